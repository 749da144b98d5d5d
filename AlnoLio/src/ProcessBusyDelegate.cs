/*
 * Declares a callback with a BWPrcInfo, a boolean state and a TabBusyLevel.
 */
namespace AlnoLio
{
	public delegate void ProcessBusyDelegate(BWPrcInfo pi, bool state, TabBusyLevel level);
}
