/*
 * Reports whether style templates exist and returns them as a collection.
 */
using System.Collections.Generic;

namespace AlnoLio
{
	public interface BWStyleContainer
	{
		bool hasStyleTemplates();
		ICollection<BWStyle> getStyleTemplates();
	}
}
