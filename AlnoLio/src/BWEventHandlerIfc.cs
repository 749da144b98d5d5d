using System;

namespace AlnoLio
{
	public interface BWEventHandlerIfc
	{
		/// <summary>
		/// Returns the delegate and system name through ref parameters.
		/// </summary>
		bool getEventHandler(BWEvent evt, ref Delegate d, ref string sysName);
		object getEventTarget();
		BWEvent[] getEvents();
	}
}
