/*
 * Declares a callback that carries a log level, timings, a length, a ratio, a command, its
 * arguments and a formatted response.
 */
using System;

namespace AlnoLio
{
	public delegate void LogEventCmdDelegate(LogLevel lvl, DateTime t1, int len, int ratio, TimeSpan tDecode, TimeSpan tDispatch, TimeSpan tRest, string cmd, object[] args, string prettyResponse);
}
