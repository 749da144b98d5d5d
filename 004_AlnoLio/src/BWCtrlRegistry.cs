using System;
using System.IO;
using System.Reflection;

namespace AlnoLio
{
	public class BWCtrlRegistry
	{
		public BWCtrlSpec[] ctrltypeset;
		public BWDecoSpec[] decotypeset;

		public static void init() { throw new NotImplementedException(); }
		public static BWCtrlRegistry deserialize(string file) { throw new NotImplementedException(); }
		public static BWCtrlRegistry deserialize(Assembly a) { throw new NotImplementedException(); }
		public static BWCtrlRegistry deserialize(TextReader r, Assembly a) { throw new NotImplementedException(); }
	}
}
