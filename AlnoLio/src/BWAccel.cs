/*
 * Turns accelerator text such as "Ctrl+Shift+F5" into one combined Keys value. parseAccel reads
 * every token as a key name, while parseCompactAccel reads the first token as a run of one-letter
 * modifiers and the last token as the key.
 */
using System;
using System.Windows.Forms;

namespace AlnoLio
{
    /// <summary>
    /// Parses accelerator strings, including Alt and Shift modifiers.
    /// </summary>
    public class BWAccel
    {
		public static Keys parseAccel(string accel)
		{
			Keys kr = Keys.None;
			if (string.IsNullOrEmpty(accel))
				return kr;
            // Both '-' and '+' separate tokens, so "Ctrl-Alt-X" and "Ctrl+Alt+X" give the same
            // result.
            string[] s_arr = accel.Split(new char[] { '-', '+' });
			for (int i = 0; i < s_arr.Length; ++i) 
			{
				Keys k;
				try
				{
					k = (Keys) Enum.Parse(typeof(Keys), s_arr[i], true);
                    // Only tokens before the last map the letters C, A and S to Control, Alt and
                    // Shift, so "C-S-S" gives Control|Shift|S.
                    if (i < s_arr.Length - 1)
                    {
                        switch (k)
                        {
                            case Keys.C: k = Keys.Control; break;
                            case Keys.A: k = Keys.Alt; break;
                            case Keys.S: k = Keys.Shift; break;
                        }
                    }
				} 
				catch(ArgumentException)
				{
					// "Ctrl" is not a Keys member, so it lands here; any other unknown token is
					// dropped without error.
					if (BWSysUtils.equalsIgnoreCase(s_arr[i], "Ctrl"))
						k = Keys.Control;
					else
						k = Keys.None;
				}
				if (k != Keys.None)
					kr |= k;
			}
			return kr;
		}

        public static Keys parseCompactAccel(string accel)
        {
            Keys kr = Keys.None;
            if (string.IsNullOrEmpty(accel))
                return kr;
            string[] s_arr = accel.Split(new char[] { '-', '+' });
            var key_s = Keys.None;
            // With one token the whole string is the key name; with more, only the first and last
            // tokens are read, e.g. "CS-X" gives Control|Shift|X.
            if (s_arr.Length > 1)
            {
                var accel_mdf = s_arr[0];
                for (int i = 0; i < accel_mdf.Length; ++i)
                {
                    try
                    {
                        key_s = (Keys)Enum.Parse(typeof(Keys), accel_mdf[i].ToString(), true);
                        switch (key_s)
                        {
                            case Keys.C: key_s = Keys.Control; break;
                            case Keys.A: key_s = Keys.Alt; break;
                            case Keys.S: key_s = Keys.Shift; break;
                        }
                    }
                    catch (ArgumentException)
                    {
                        if (BWSysUtils.equalsIgnoreCase(accel_mdf, "Ctrl"))
                            key_s = Keys.Control;
                        else
                            key_s = Keys.None;
                    }
                    if (key_s != Keys.None)
                        kr |= key_s;
                }
                
            }
            // Parsed without a catch, so an unknown key name here throws ArgumentException to the
            // caller.
            kr |= (Keys)Enum.Parse(typeof(Keys), s_arr[s_arr.Length-1], true);
            return kr;
        }
    }
}
