using System;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWResponseContext
	{
		public static BWResponseContext Current { get; private set; } = new BWResponseContext();

		public static BWResponseContext begin(BWController c) { throw new NotImplementedException(); }
		public static void dispatched() { throw new NotImplementedException(); }
		public static void end() { throw new NotImplementedException(); }
		public static bool requiresDispatched(BWCmdEntry cmd) { throw new NotImplementedException(); }
		public void pushInvalidate(Control c) { throw new NotImplementedException(); }
		public void pushInvalidate(BWElement e) { throw new NotImplementedException(); }
	}
}
