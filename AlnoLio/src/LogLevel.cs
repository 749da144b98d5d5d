/*
 * Bit-flag log categories whose powers-of-two values combine with OR, with none as zero.
 */
using System;

namespace AlnoLio
{
	[Flags]
	public enum LogLevel
	{
		none = 0,
		error = 1,
		warning = 2,
		debug = 4,
		http = 8,
		bml = 16,
		comet = 32,
		robot = 64
	}
}
