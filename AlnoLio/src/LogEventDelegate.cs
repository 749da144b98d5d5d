/*
 * Declares a callback that receives a LogLevel and a message string.
 */
namespace AlnoLio
{
	public delegate void LogEventDelegate(LogLevel l, string msg);
}
