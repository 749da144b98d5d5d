/*
 * Enumeration with two members, queued (zero, the default) and blocking.
 */
namespace AlnoLio
{
	public enum EventSync { queued, blocking }
}
