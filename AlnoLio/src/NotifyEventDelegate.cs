/*
 * Declares a callback with a LogLevel, a message and a detail string.
 */
namespace AlnoLio
{
	public delegate void NotifyEventDelegate(LogLevel lvl, string msg, string detail);
}
