using System;
using System.Globalization;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// Input format of an entry field. A format such as "EUR #,##0.00 net" splits into a header
	/// ("EUR "), a flow mask made of the subclass's FmtChars ("#,##0.00") and a trailer (" net").
	/// The entry text always keeps header and trailer; the caret works only in between.
	/// </summary>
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

		/// <summary>
		/// The flow mask is the first run of FmtChars in fmt; the subclass then adapts it
		/// (adoptMasks), and the long flow mask, a String.Format pattern of the whole entry text, is
		/// built from it, e.g. "EUR {0:#,##0.##} net".
		/// </summary>
		public void setFormat(string fmt)
		{
			int i0 = fmt.IndexOfAny(FmtChars.ToCharArray());
			if (i0 < 0) i0 = fmt.Length;
			int i1 = i0;
			while (i1 < fmt.Length && FmtChars.IndexOf(fmt[i1]) > -1) i1++;
			_header = fmt.Substring(0, i0);
			_flowMask = fmt.Substring(i0, i1 - i0);
			_trailer = fmt.Substring(i1);
			_headerLength = _header.Length;
			_trailerLength = _trailer.Length;
			adoptMasks();
			_longFlowMask = escape(_header) + "{0:" + _flowMask + "}" + escape(_trailer);
		}

		private static string escape(string s)
		{
			return s.Replace("{", "{{").Replace("}", "}}");
		}

		/// <summary>
		/// The entry text of v: header, v in the flow mask, trailer.
		/// </summary>
		protected string validate(double v)
		{
			return String.Format(_longFlowMask, v);
		}

		/// <summary>
		/// Applies a typed key to the entry text s, caret at i0 with selLen characters selected.
		/// Returns 0 when the text stays, 1 when only the caret moved, 2 when the text changed and
		/// is shown as it is, 3 when it changed and goes through updateContent to be checked and
		/// formatted. Digits, and a minus sign at the start of the flow, replace the selection;
		/// backspace deletes it or the character before the caret, never the header; any other
		/// character is refused with a beep. Other control keys (copy, paste, Enter) are left to
		/// the entry box.
		/// </summary>
		public virtual int processKey(KeyPressEventArgs e, ref string s, ref int i0, ref int selLen)
		{
			char c = e.KeyChar;
			if (Char.IsControl(c) && c != '\b')
			{
				e.Handled = false;
				return 0;
			}
			e.Handled = true;
			int i1 = Math.Max(Math.Min(i0 + selLen, s.Length - _trailerLength), i0);
			if (c == '\b')
			{
				if (i1 == i0)
				{
					if (i0 <= _headerLength) return 0;
					i0--;
				}
				s = s.Remove(i0, i1 - i0);
			}
			else if (Char.IsDigit(c) || (c == NumberFormatInfo.CurrentInfo.NegativeSign[0] && i0 == _headerLength && s.IndexOf(c) < 0))
			{
				s = s.Remove(i0, i1 - i0).Insert(i0, Char.ToString(c));
				i0++;
			}
			else
			{
				BWSysUtils.beep();
				return 0;
			}
			selLen = 0;
			return 3;
		}
	}
}
