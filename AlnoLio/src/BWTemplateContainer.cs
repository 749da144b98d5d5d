/*
 * Reports whether templates of type T exist and returns them.
 */
using System.Collections.Generic;

namespace AlnoLio
{
	public interface BWTemplateContainer
	{
		bool hasTemplates<T>();
		ICollection<T> getTemplates<T>();
	}
}
