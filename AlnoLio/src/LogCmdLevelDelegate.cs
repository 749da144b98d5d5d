/*
 * Declares a callback that pairs a Guid with an integer level.
 */
using System;

namespace AlnoLio
{
	public delegate void LogCmdLevelDelegate(Guid g, int level);
}
