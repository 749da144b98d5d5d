/*
 * Enumeration with three members: Internal (zero), External and CmdPending.
 */
namespace AlnoLio
{
	public enum TabBusyLevel { Internal, External, CmdPending }
}
