/*
 * Declares a callback with a Guid, a command string, a send time and variable arguments.
 */
using System;

namespace AlnoLio
{
	public delegate void LogBeginCmdDelegate(Guid g, string cmd, DateTime tSent, params object[] args);
}
