using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlnoLio
{
	// Refuses a typed character when the text it would produce does not match the pattern.
	public class BWTextInputFilter
	{
		private Regex _re;

		public BWTextInputFilter(string p)
		{
			Pattern = p;
			_re = string.IsNullOrEmpty(p) ? null : new Regex(p);
		}

		public string Pattern { get; private set; }

		public void checkMatch(IfcTextInputWidget w, KeyPressEventArgs e)
		{
			if (_re == null || char.IsControl(e.KeyChar)) return;
			string text = (w as Control)?.Text ?? "";
			int i0 = System.Math.Min(w.SelectionStart, text.Length);
			string s = text.Remove(i0, System.Math.Min(w.SelectionLength, text.Length - i0)).Insert(i0, e.KeyChar.ToString());
			if (!_re.IsMatch(s)) e.Handled = true;
		}
	}
}
