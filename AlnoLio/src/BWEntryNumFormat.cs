/*
 * Checks and formats numeric input in a masked edit box, using the header, trailer and masks kept
 * by BWEntryFormat. Content is stripped of header, trailer and group separators, parsed as a
 * double in the current culture, range-checked, and rewritten through the long flow mask. The
 * mask's decimal slots are made optional by adoptMasks and set back to fixed digits by patchLfm,
 * matching how many decimals the user typed. Rejected input beeps and leaves the caller's content
 * unused.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;

namespace AlnoLio
{
    internal class BWEntryNumFormat : BWEntryFormat
    {
        private double _minVal = Double.MinValue;
        private double _maxVal = Double.MaxValue;
        /// <summary>
        /// Decimal digits the mask allows, set by adoptMasks; while 0, processKey gives a typed
        /// decimal separator no special handling.
        /// </summary>
        private int _desc = 0;

        /// <summary>
        /// Separators come from the current culture's currency settings, read once when the type is
        /// initialized.
        /// </summary>
        static char CGS = CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator[0];
        static char CDS = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0];

        protected override string FmtChars { get { return ",#0."; } }

        public BWEntryNumFormat() : base()
        {
        }

        public override void setRange(string min, string max)
        {
            // A null or unparseable bound keeps the previous one, which starts as the full double
            // range.
            double _val;
            if (min != null && Double.TryParse(min, out _val))
                _minVal = _val;

            if (max != null && Double.TryParse(max, out _val))
                _maxVal = _val;
        }

        public override object getValue(string s)
        {
            double _val;
            // Unparseable content yields null rather than a number.
            if (Double.TryParse(getNormalizedContent(s), out _val))
                return _val;
            return null;
        }

        public override string setValue(string s)
        {
            double _val;
            if (Double.TryParse(s, out _val))
                return validate(_val);
            // Unparseable input leaves only header and trailer.
            return _header + _trailer;
        }

        // number of characters after the last decimal separator of the value
        private static int getPrecision(string s)
        {
            int idx = 0;
            int precision = 0;
            char[] _chars = s.ToCharArray();
            // Scans from the end, so only the last separator counts; with none the precision stays 0,
            // e.g. "12,345" gives 3 when the separator is ','.
            for (int i = s.Length - 1; i > -1; i--)
            {
                if (_chars[i] == CDS)
                {
                    precision = idx;
                    break;
                }
                idx++;
            }
            return precision;
        }

        // adapt the long flow mask to the dynamically determined precision of the value to format
        private string patchLfm(string s)
        {
            string lfm = _longFlowMask;
            try
            {
                int precision = getPrecision(s);
                if (precision > 0)
                {
                    // Matches '.' followed by exactly precision '#' slots, e.g. precision 2 turns
                    // "0.###" into "0.00#", so a typed "1.50" keeps its zero.
                    Regex exp = new Regex(@"\.([#]{" + precision + @"})");
                    lfm = exp.Replace(lfm, @"." + new String('0', precision));
                }
            }
            catch (Exception)
            {
            }
            // Any failure returns the unpatched mask.
            return lfm;
        }

        /// <summary>
        /// called to check and format the content of an entry box
        /// </summary>
        /// <param name="s">vale to check/format</param>
        /// <param name="i0">desired caret position</param>
        /// <param name="tLen">total length of content where a shrink of length would be computed as 0</param>
        public override bool updateContent(ref string s, ref int i0, int tLen)
        {
            try
            {
                s = getNormalizedContent(s);
                // With '.' as separator and _desc 2, "1.234" is rejected (1 < 5-2-1) while "1.23"
                // passes; a separator at index 0 escapes this check.
                int lastDesc = s.LastIndexOf(CDS);
                if (lastDesc > 0 && lastDesc < s.Length - _desc - 1)
                {
                    BWSysUtils.beep();
                    return false;
                }

                int oldLen = s.Length;
                // Empty or invalid text throws FormatException, handled below.
                double val = double.Parse(s, NumberStyles.Number);
                if (val < _minVal || val > _maxVal)
                {
                    BWSysUtils.beep();
                    return false;
                }

                string lfm = patchLfm(s);

                s = String.Format(lfm, val);
                // A first typed character puts the caret after it; otherwise the caret shifts by
                // the length change against tLen, never below 0.
                if (oldLen == 1)
                    i0 = _headerLength + 1;
                else
                {
                    int r = i0 + (s.Length - tLen);
                    i0 = Math.Max(r, 0);
                }
                return true;
            }
            catch (FormatException)
            {
                // Empty content is accepted and resets the box to header plus trailer.
                if (!String.IsNullOrEmpty(s))
                {
                    BWSysUtils.beep();
                    return false;
                }
                
                s = _header + _trailer;
                i0 = _headerLength;
                return true;
            }
        }

       public override int processKey(KeyPressEventArgs e, ref string s, ref int i0, ref int selLen)
       {
           // Marked handled first, so the control never inserts the key itself.
           e.Handled = true;
           if (i0 > s.Length - _trailerLength)
               return 0;
           if (i0 < _headerLength)
               return 0;

           if (e.KeyChar == CDS)
           {
               if (_desc > 0)
               {
                   int decimalPos = s.IndexOf(CDS);
                   // Inserts only when no separator exists and at most _desc characters follow the
                   // caret; at the start a 0 is added, e.g. "12", _desc 2, caret 0 gives "0.12",
                   // caret 2.
                   if (decimalPos < 0 && !(i0 < s.Length - _trailerLength - this._desc))
                   {
                       s = s.Insert(i0, Char.ToString(e.KeyChar));
                       if (i0 == _headerLength)
                           s = s.Insert(i0++, "0");
                       i0 = i0 + 1;
                       return 2;
                   }
                   else if (decimalPos
                        > -1)
                   {
                       // An existing separator makes the key just move the caret behind it.
                       i0 = Math.Min(decimalPos + 1, s.Length);
                       return 1;
                   }
               }
           }
           return base.processKey(e, ref s, ref i0, ref selLen);
       }

       public override String getNormalizedContent(String s)
       {
           StringBuilder sb = new StringBuilder();
           char[] chars = s.ToCharArray();
           // With '.' as group separator and no header or trailer, "1.234,5" becomes "1234,5".
           for (int i = _headerLength; i < s.Length - _trailerLength; i++)
           {
               if (chars[i] != CGS) sb.Append(chars[i]);                
           }
           return sb.ToString();
       }

       protected override void adoptMasks()
       {
           if (_flowMask.Length > 0)
           {
               // From the last '.' on, '0' slots become '#' and the length minus the dot sets
               // _desc, e.g. "0.00" gives ".##" and 2.
               int lastDecimal = _flowMask.LastIndexOf('.');
               if (lastDecimal > -1)
               {
                   string _subMask = _flowMask.Substring(lastDecimal);
                   string _numMask = _subMask.Replace('0', '#');
                   _desc = _numMask.Length - 1;
                   _flowMask = _flowMask.Replace(_subMask, _numMask);
               }
           }
       }
    }
}
