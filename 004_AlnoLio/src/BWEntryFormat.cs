using System;
using System.Windows.Forms;

namespace AlnoLio
{
	public abstract class BWEntryFormat
	{
		protected string _header = "";
		protected string _trailer = "";
		protected string _flowMask = "";
		protected string _longFlowMask = "";
		protected int _headerLength;
		protected int _trailerLength;

		protected abstract string FmtChars { get; }
		protected abstract void adoptMasks();
		public abstract string getNormalizedContent(string s);
		public abstract object getValue(string s);
		public abstract void setRange(string min, string max);
		public abstract string setValue(string s);
		public abstract bool updateContent(ref string s, ref int i0, int tLen);

		protected string validate(double v) { throw new NotImplementedException(); }
		public virtual int processKey(KeyPressEventArgs e, ref string s, ref int i0, ref int selLen) { throw new NotImplementedException(); }
	}
}
