/*
 * Reads a WeakReference's target as T, or null when the reference is null, its target is gone or
 * the target is of another type.
 */
using System;

namespace AlnoLio
{
	public static class BWReference
	{
		public static T getTarget<T>(this WeakReference r) where T : class
		{
			return r != null ? r.Target as T : null;
		}
	}
}
