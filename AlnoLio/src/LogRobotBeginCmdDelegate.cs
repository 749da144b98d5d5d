/*
 * Declares a callback that receives a Guid and a BWCmdEntry.
 */
using System;

namespace AlnoLio
{
	public delegate void LogRobotBeginCmdDelegate(Guid g, BWCmdEntry cmd);
}
