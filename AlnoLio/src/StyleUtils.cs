/*
 * Reads and writes named attributes of a BWStyle by scanning its attr list for a case-insensitive
 * name match, then turns the found value into fonts, borders, colours, brushes, padding, numbers
 * or booleans. The lookups return the first matching attribute and fall back to a caller-supplied
 * default when the style, its list or the key is absent. Typed getters go through getProperty,
 * whose object overload treats a returned reference other than the one passed in as "found".
 * String-based getters go through tryGetValue and then parse the raw text, either with trimNumeric
 * or with the TypeConverter of a sample object.
 */
using System;
using System.Drawing;

namespace AlnoLio
{
    #region  StyleUtils

    public class StyleUtils
    {
        /// <summary>
        /// Joins the names of all installed font families, each followed by a comma, so the result
        /// ends with a trailing comma and is empty when no family is listed.
        /// </summary>
        public static String dumpFontFamilies()
        {
            String buf = "";
            foreach (FontFamily family in System.Drawing.FontFamily.Families)
            {
                buf += family.Name + ",";
            }
            return buf;
        }

        /// <summary>
        /// Parses val as a double, or else the longest leading run of Char.IsNumber characters. For
        /// "12px", parsing fails, the scan stops at 'p' (i = 2) and recurses on "12", giving 12.
        /// For "1.5em", '.' is not a number character, so the result is 1. An empty string or a
        /// leading non-digit ends in 0.
        /// </summary>
        public static double trimNumeric(String val)
        {
            double dval = 0;
            if (double.TryParse(val, out dval))
            {
                return dval;
            }
            else
            {
                char[] cc = val.ToCharArray();
                for(int i = 0; i < cc.Length; i++)
                {
                    if(!Char.IsNumber(cc[i]))
                    {
                        return trimNumeric(val.Substring(0, i));
                    }
                }
            }
            return dval;
        }

        public static Boolean hasProperty(BWStyle style, String key)
        {
            if (style == null || style.attr == null) return false;

            foreach (BWStyleAttr psa in style.attr)
            {
                if (BWSysUtils.equalsIgnoreCase(key, psa.getName()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Passes obj in as the default and reports true only when a different reference comes
        /// back, so a lookup that returns the default counts as not found. Callers that pass null
        /// get true only for a non-null value.
        /// </summary>
        public static Boolean getProperty(BWStyle style, String key, ref Object obj)
        {
            Object o = getProperty<Object>(style, key, obj);
            if (o != obj)
            {
                obj = o;
                return true;
            }
            return false;
        }

        public static T getProperty<T>(BWStyle style, String key, T def)
        {
            if (style == null || style.attr == null) return def;

            foreach (BWStyleAttr psa in style.attr)
            {
                if (BWSysUtils.equalsIgnoreCase(key, psa.getName()))
                {
                    return psa.getValue<T>(def);
                }
            }
            return def;
        }

        public static Boolean setProperty(BWStyle style, String key, Object val)
        {
            if (style == null || style.attr == null) return false;

            foreach (BWStyleAttr psa in style.attr)
            {
                if (BWSysUtils.equalsIgnoreCase(key, psa.getName()))
                {
                    psa.Object = val;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits the "border" value on space, comma or semicolon: the first token is matched
        /// case-insensitively against ButtonBorderStyle names and the second is the width, so
        /// "solid 2" gives Solid and 2. Missing tokens leave the ref arguments unchanged.
        /// </summary>
        public static Boolean getBorder(BWStyle s, ref System.Windows.Forms.ButtonBorderStyle bStyle, ref int width)
        {
            String val = null;
            if (tryGetValue(s, "border", out val))
            {
                var args = val.Split(new char[] { ' ', ',', ';' });
                if (args.Length > 0) bStyle = (System.Windows.Forms.ButtonBorderStyle)Enum.Parse(typeof(System.Windows.Forms.ButtonBorderStyle), args[0], true);
                if (args.Length > 1) width = int.Parse(args[1]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from def, applies a whole "font" attribute first, then replaces family, size and
        /// style in that order, each step building a new font from the current one. The result is
        /// true when the final font differs from def, or, when def is null, when any font was
        /// produced.
        /// </summary>
        public static Boolean getFont(BWStyle s, out Font fnt, Font def)
        {
            fnt = def;
            Font orig = fnt;

            if (hasProperty(s, "font"))
                fnt = getProperty(s, "font", def);
            if (hasProperty(s, "fontfamily"))
            {
                FontFamily family = getProperty(s, "fontfamily", def.FontFamily);
                fnt = BWFontFactory.create(family, fnt.Size, fnt.Style);
            }
            if (hasProperty(s, "fontsize"))
            {
                int fsize = getProperty(s, "fontsize", 0);
                fnt = BWFontFactory.create(fnt.FontFamily, fsize, fnt.Style);
            }
            if (hasProperty(s, "fontstyle"))
            {
                FontStyle fs = getProperty(s, "fontstyle", def.Style);
                fnt = BWFontFactory.create(fnt.FontFamily, fnt.Size, fs);
            }

            if (orig == null)
            {
                if (fnt == null)
                {
                    if (def != null)
                        fnt = def;
                    return false;
                }
                else return true;
            }
            else
                return !orig.Equals(fnt);
        }

        /// <summary>
        /// Converts val with the TypeConverter of refObj's runtime type, so refObj must be non-null
        /// and only supplies the target type.
        /// </summary>
        public static object getTypeValue(String val, ref object refObj)
        {
            System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(refObj.GetType());
            return tc.ConvertFromString(val);
        }

        public static Boolean tryGetValue(BWStyle s, String key, out String val)
        {
            val = null;
            if (key != null && s != null && s.attr != null)
            {
                foreach (BWStyleAttr pnv in s.attr)
                {
                    if (BWSysUtils.equalsIgnoreCase(key, pnv.getName()))
                    {
                        val = pnv.Value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the key is missing or the conversion yields null; in that second case
        /// obj is also overwritten with null.
        /// </summary>
        public static Boolean getValueByRef(BWStyle s, String key, ref Object obj)
        {
            String val = null;
            if (tryGetValue(s, key, out val))
            {
                obj = getTypeValue(val, ref obj);
                return obj == null ? false : true;
            }
            return false;
        }

        /// <summary>
        /// Uses trimNumeric, so a value such as "12px" gives 12 instead of failing.
        /// </summary>
        public static double getDoubleValue(BWStyle s, String key, double defVal)
        {
            String val = null;
            if (tryGetValue(s, key, out val))
            {
                return trimNumeric(val);
            }
            return defVal;
        }

        public static Boolean getDoubleValue(BWStyle s, String key, ref double refObj)
        {
            String val = null;
            if (tryGetValue(s, key, out val))
            {
                refObj = trimNumeric(val);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each of these object-based getters passes null as the default, so any non-null stored
        /// value counts as found and is then cast to the expected type.
        /// </summary>
        public static Boolean getBool(BWStyle s, String key, ref Boolean val)
        {
            Object o = null;
            if (getProperty(s, key, ref o))
            {
                val = (Boolean)o;
                return true;
            }
            return false;
        }
        public static Boolean getBrush(BWStyle s, String key, out Brush b, Brush def)
        {
            Object o = null;
            if(getProperty(s, key, ref o))
            {
                b = new SolidBrush((Color)o);
                return true;
            }
            b = def;
            return false;
        }

        public static Boolean getFont(BWStyle s, String key, out Font f, Font def)
        {
            Object o = null;
            if(getProperty(s, key, ref o))
            {
                f = (Font)o;
                return true;
            }
            f = def;
            return false;
        }


        public static Boolean getColor(BWStyle s, String key, out Color clr, Color def)
        {
            Object o = null;
            if (getProperty(s, key, ref o))
            {
                clr = (Color)o;
                return true;
            }
            clr = def;
            return false;
        }

        /// <summary>
        /// Reads the fixed key "padding" and falls back to def when it is absent.
        /// </summary>
        public static Boolean getPadding(BWStyle s, out System.Windows.Forms.Padding pad, System.Windows.Forms.Padding def)
        {
            Object o = null;
            if (getProperty(s, "padding", ref o))
            {
                pad = (System.Windows.Forms.Padding)o;
                return true;
            }
            pad = def;
            return false;

        }
    }

    #endregion
}
