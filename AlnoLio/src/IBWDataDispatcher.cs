/*
 * Contract for looking up elements by id and root, and for dispatching XML responses.
 */
using System;

namespace AlnoLio
{
	public interface IBWDataDispatcher
	{
		BWElement doLookupElement(string id, string root);
		bool dispatchResponse(string xmlContent, BWCmdUnit cu, ref Guid g);
		bool dispatchResponse(string xmlContent, BWCmdUnit cu);
	}
}
