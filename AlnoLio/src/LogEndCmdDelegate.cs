/*
 * Declares a callback with two Guids, a response, three timestamps and an integer ratio.
 */
using System;

namespace AlnoLio
{
	public delegate void LogEndCmdDelegate(Guid gRef, Guid g, string response, DateTime tArrived, DateTime tDecoded, DateTime tEnd, int ratio);
}
