/*
 * Declares a callback that receives a Guid and a response string.
 */
using System;

namespace AlnoLio
{
	public delegate void LogRobotEndCmdDelegate(Guid g, string response);
}
