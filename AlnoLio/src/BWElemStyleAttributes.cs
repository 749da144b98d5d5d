/*
 * Defines style elements that each tie a style name, a target .NET type and a style-type tag
 * together, along with the TypeConverters that turn style text into fonts, sizes, colors, padding
 * and borders and back. Each element class fills its name, destination type and style type in its
 * constructor. Where it overrides getTypeConverter, it hands out a shared converter instance, and
 * the TypeConverter attribute on the class names the converter that TypeDescriptor finds. The
 * converters handle both directions in ConvertTo, choosing the branch by destination type, and
 * return null for pairs they do not handle. Border text is parsed into a line style, a color and a
 * width; parse failures are logged and replaced by one shared empty border.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
    #region Font Style
    /// <summary>
    /// Converts between FontStyle flags and a space-separated word list, so Bold | Italic
    /// corresponds to "Bold Italic".
    /// </summary>
    internal class BWFontStyleConverter : TypeConverter
    {
        /// <summary>
        /// One shared instance; the converter keeps no per-call state, only the static type list.
        /// </summary>
        internal static BWFontStyleConverter 
            Default = new BWFontStyleConverter();

        /// <summary>
        /// Target types accepted by CanConvertTo; any type not in this list is reported as
        /// unsupported.
        /// </summary>
        private static Type[] typeCons = { typeof(String), typeof(FontStyle) };

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            foreach (Type t in typeCons)
                if (t == destinationType) return true;
            return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                // A value that is not a FontStyle skips this branch and ends in the null return at
                // the bottom.
                if (value is FontStyle)
                {
                    FontStyle fs = (FontStyle)value;
                    // FontStyle.ToString gives comma-separated flag names; splitting on commas and
                    // spaces and rejoining with single spaces turns "Bold, Italic" into "Bold
                    // Italic".
                    String s = String.Join(" ", fs.ToString().Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    return String.Format("{0}", s);
                }
            }
            else if (destinationType == typeof(FontStyle))
            {
                string s = value != null ? value.ToString() : null;
                // Null or empty text means no flags, so Regular, the zero value, is returned
                // without parsing.
                if (String.IsNullOrEmpty(s)) return FontStyle.Regular;
                // Restores the enum's comma form before parsing, so "Bold Italic" becomes "Bold,
                // Italic"; Regular is passed as the fallback value.
                s = s.Replace(" ", ", ");
                return BWSysUtils.parseEnum<FontStyle>(s, FontStyle.Regular);
            }
            return null;
        }
    }
    #endregion

    #region Font Family
    /// <summary>
    /// Style element for the fontfamily style, whose value is a FontFamily converted by
    /// BWFontFamilyConverter.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BWFontFamilyConverter))]
    public class BWFontFamilyElement : BWStyleElement
    {
        public BWFontFamilyElement()
        {
            _name = "fontfamily";
            _dstType = typeof(FontFamily);
            _sType = BWConst.StyleType.fontfamily;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so name and types are set before the
        /// family is stored through the inherited Object member.
        /// </summary>
        public BWFontFamilyElement(FontFamily ff) : this()
        {
            Object = ff;
        }
        
        /// <summary>
        /// Returns the shared family converter instead of creating one per element.
        /// </summary>
        protected override TypeConverter getTypeConverter()
        {
            return BWFontFamilyConverter.Default;
        }
    }

    internal class BWFontFamilyConverter : TypeConverter
    {
        internal static BWFontFamilyConverter Default = new BWFontFamilyConverter();

        private static Type[] typeCons = { typeof(String), typeof(FontFamily) };

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            foreach (Type t in typeCons)
                if (t == destinationType) return true;
            return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                // Text is already in target form and is passed through unchanged.
                if (value is String) return (String)value;
                if (value is FontFamily)
                {
                    FontFamily ff = (FontFamily)value;
                    // Only the family's Name is written, which is what the FontFamily branch below
                    // looks up again.
                    return String.Format("{0}", ff.Name);
                }
            }
            else if (destinationType == typeof(FontFamily))
            {
                FontFamily ff;
                // The text is used as a family name; ff is returned whether or not tryGetFamily
                // reports success, so a failed lookup yields whatever it left in ff.
                BWFontFactory.tryGetFamily(value.ToString(), out ff);
                return ff;
            }
            return null;
        }
    }
    #endregion

    #region Font Size
    /// <summary>
    /// Style element for fontsize, typed as Int32 and converted by the shared BWInt32Converter.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BWInt32Converter))]
    public class BWFontSizeElement : BWStyleElement
    {
        public BWFontSizeElement()
        {
            _name = "fontsize";
            _dstType = typeof(Int32);
            _sType = BWConst.StyleType.fontsize;
        }
        protected override TypeConverter getTypeConverter()
        {
            return BWInt32Converter.Default;
        }
    }
    #endregion

    #region Color
    /// <summary>
    /// Style element for backgroundcolor; it uses the same BWColorConverter as BWColorElement and
    /// differs only in name and style type.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BWColorConverter))]
    public class BWBackColorElement : BWStyleElement
    {
        public BWBackColorElement() : base()
        {
            _name = "backgroundcolor";
            _dstType = typeof(Color);
            _sType = BWConst.StyleType.backgroundcolor;
        }
        public BWBackColorElement(Color c) : this()
        {
            Object = c;
        }

        protected override TypeConverter getTypeConverter()
        {
            return BWColorConverter.Default;
        }
    }

    [Serializable]
    [TypeConverter(typeof(BWColorConverter))]
    public class BWColorElement : BWStyleElement
    {
        public BWColorElement() : base()
        {
            Name = "color";
            _dstType = typeof(Color);
            _sType = BWConst.StyleType.color;
        }

        public BWColorElement(Color c) : this()
        {
            Object = c;
        }

        /// <summary>
        /// Parses color text without keeping an element. A temporary element receives the text as
        /// Value, and getValue is asked for the color with def as its fallback argument.
        /// </summary>
        public static Color Parse(string val, Color def)
        {
            BWColorElement e = new BWColorElement();
            e.Value = val;
            return e.getValue(def);
        }

        protected override TypeConverter getTypeConverter()
        {
            return BWColorConverter.Default;
        }
    }

    /// <summary>
    /// Extends the framework ColorConverter so colors are written as fixed-width hex and read back
    /// with the base class's own string parsing.
    /// </summary>
    internal class BWColorConverter : ColorConverter
    {
        internal static BWColorConverter Default = new BWColorConverter();

        private static Type[] typeCons = { typeof(String), typeof(Color) };

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            foreach (Type t in typeCons)
                if (t == destinationType) return true;
            // Destination types outside the list are answered by ColorConverter itself.
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                if (value is Color)
                {
                    Color c = (Color)value;
                    // Alpha comes first, with two upper-case hex digits per channel: opaque red
                    // (A=255, R=255, G=0, B=0) gives "#FFFF0000".
                    return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
                }
            }
            else if (destinationType == typeof(Color))
            {
                // Any value is first turned into text and then parsed by the inherited
                // ConvertFromString, so color names and other forms it accepts work here too.
                return ConvertFromString(value.ToString());
            }
            // Other destination types, and non-Color values bound for String, give null.
            return null;
        }
    }
    #endregion

    #region Padding
    /// <summary>
    /// The attribute resolves to the PaddingConverter declared in this namespace, which C# finds
    /// before the Windows Forms class of the same name brought in by the using directive.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PaddingConverter))]
    public class BWPaddingElement : BWStyleElement
    {
        public BWPaddingElement() : base()
        {
            Name = "padding";
            _dstType = typeof(Padding);
            _sType = BWConst.StyleType.padding;
        }

        public BWPaddingElement(Padding p) : this()
        {
            Object = p;
        }
    }

    /// <summary>
    /// Reads padding either as one number for all sides or as four numbers in Left, Top, Right,
    /// Bottom order, and writes it as four comma-separated numbers.
    /// </summary>
    internal class PaddingConverter : TypeConverter
    {
        private static Type[] typeCons = { typeof(String), typeof(Padding) };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            foreach (Type t in typeCons)
                if (t == sourceType) return true;
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            foreach (Type t in typeCons)
                if (t == destinationType) return true;
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Padding values pass through as they are.
            if (value is Padding) return (Padding)value;
            else if (value is String)
            {
                Padding p = new Padding();
                String s = value.ToString();
                // Any of comma, semicolon, colon or space separates, so "1,2,3,4" and "1 2 3 4"
                // both work. Empty parts from doubled separators, such as ", ", are dropped.
                String[] sp = s.Split(new Char[] { ',', ';', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // One number fills every side, so "5" gives 5 on all four. Any count other than
                // one or four leaves the new Padding at zero, so "1 2 3" gives 0 on every side.
                if (sp.Length == 1)
                {
                    p.All = Int32.Parse(sp[0]);
                }
                else if (sp.Length == 4)
                {
                    // Int32.Parse throws on a non-numeric part, and nothing in this method catches
                    // it.
                    p.Left = Int32.Parse(sp[0]);
                    p.Top = Int32.Parse(sp[1]);
                    p.Right = Int32.Parse(sp[2]);
                    p.Bottom = Int32.Parse(sp[3]);
                }
                return p;
            }
            else return null;
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                if (value is Padding)
                {
                    Padding p = (Padding)value;
                    // The four-value form parses back through the four-part branch, so
                    // Padding(1,2,3,4) gives "1,2,3,4".
                    return String.Format("{0},{1},{2},{3}", p.Left, p.Top, p.Right, p.Bottom);
                }
            }
            else if (destinationType == typeof(Padding))
            {
                // Uses the same splitting and one-or-four rule as ConvertFrom, applied to the
                // value's text.
                Padding p = new Padding();
                String s = value.ToString();
                string[] sp = s.Split(new Char[] { ',', ';', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (sp.Length == 1)
                {
                    p.All = Int32.Parse(sp[0]);
                }
                else if (sp.Length == 4)
                {
                    p.Left = Int32.Parse(sp[0]);
                    p.Top = Int32.Parse(sp[1]);
                    p.Right = Int32.Parse(sp[2]);
                    p.Bottom = Int32.Parse(sp[3]);
                }
                return p;
            }
            return null;
        }
    }
    #endregion

    #region Border
    /// <summary>
    /// Instead of System.Windows.Forms.ButtonBorderStyle
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BorderConverter))]
    public class BWBorderElement : BWStyleElement
    {
        /// <summary>
        /// Four slots, each null until assigned.
        /// </summary>
        public static BWBorderElement[]
             BEA = new BWBorderElement[4];
        /// <summary>
        /// Shared fallback returned by BorderConverter when border text cannot be parsed. Every
        /// failure hands out this one instance, so changing its fields changes the result of all
        /// such failures.
        /// </summary>
        public static BWBorderElement NONE =
            new BWBorderElement(ButtonBorderStyle.None);

        internal enum BWidth { thin, medium, thick };

        /// <summary>
        /// Width, color and line style are set by BorderConverter when text is parsed, and read
        /// again when the border is written as text.
        /// </summary>
        internal int bWidth;
        internal Color bColor;
        internal ButtonBorderStyle bStyle;

        /// <summary>
        /// Border elements convert to their own type, so a parsed value is itself a BWBorderElement
        /// carrying the three fields above.
        /// </summary>
        public BWBorderElement()
        {

            Name = "border";
            _dstType = typeof(BWBorderElement);
            _sType = BWConst.StyleType.border;
        }

        public BWBorderElement(ButtonBorderStyle s) : this()
        {
            Object = s;
        }
    }

    /// <summary>
    /// Left BWBorderElement wrapper class
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BorderConverter))]
    public class BWBorderElementLeft : BWBorderElement
    {
        public BWBorderElementLeft() : base()
        {
            // Replaces the name set by the base constructor; destination type, style type and
            // converter stay those of BWBorderElement.
            Name = "borderleft";
        }
    }

    /// <summary>
    /// Top BWBorderElement wrapper class
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BorderConverter))]
    public class BWBorderElementTop : BWBorderElement
    {
        public BWBorderElementTop() : base()
        {
            Name = "bordertop";
        }
    }

    /// <summary>
    /// Right BWBorderElement wrapper class
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BorderConverter))]
    public class BWBorderElementRight : BWBorderElement
    {
        public BWBorderElementRight() : base()
        {
            Name = "borderright";
        }
    }

    /// <summary>
    /// Bottom BWBorderElement wrapper class
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BorderConverter))]
    public class BWBorderElementBottom : BWBorderElement
    {
        public BWBorderElementBottom() : base()
        {
            Name = "borderbottom";
        }
    }

    /// <summary>
    /// Converts between border text, border elements and the Windows Forms BorderStyle used by
    /// controls.
    /// </summary>
    internal class BorderConverter : TypeConverter
    {
        private static Type[] typeCons = { typeof(String), typeof(BorderStyle), typeof(BWBorderElement) };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return Array.Exists(typeCons, t => t == sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Picks the branch by the first listed type the value is an instance of: 0 for text, 2
            // for a border element. A BorderStyle or any other value falls out of the switch and
            // gives null.
            switch (Array.FindIndex(typeCons, t => t.IsInstanceOfType(value)))
            {
                case 0:
                    #region String
                    try
                    {
                        BWBorderElement b = new BWBorderElement();

                        // The parts are style, color and width in that order. Empty parts are
                        // kept, so exactly one separator must sit between them. For example,
                        // "solid,Red,2" gives style Solid (matched ignoring case), color Red, and
                        // a width from trimNumeric of "2".
                        string[] sp = value.ToString().Split(new Char[] { ' ', ',', ';', ':' });
                        b.bStyle = (ButtonBorderStyle)Enum.Parse(typeof(ButtonBorderStyle), sp[0], true);
                        b.bColor = (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(sp[1]);
                        b.bWidth = (int)StyleUtils.trimNumeric(sp[2]);

                        return b;
                    }
                    catch (Exception ex)
                    {
                        // A wrong style name, an unparsable color or fewer than three parts all
                        // end here; the exception is logged as a warning and the shared NONE is
                        // returned.
                        BWLog.warning("Styling fault", ex);
                        return BWBorderElement.NONE;
                    }
                #endregion
                case 2:
                    #region BWBorderElement
                    // An existing border element is returned as the same object, not copied.
                    return (BWBorderElement)value;
                #endregion
            }
            return null;
        }
        
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return Array.Exists(typeCons, t => t == destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                if (value is BWBorderElement)
                {
                    BWBorderElement b = value as BWBorderElement;
                    // Writes the style name, the color as a signed ARGB integer and the width: a
                    // solid opaque red border of width 2 gives "Solid,-65536,2".
                    return String.Format("{0},{1},{2}", b.bStyle, b.bColor.ToArgb(), b.bWidth);
                }
                else if (value is ButtonBorderStyle)
                    return ((ButtonBorderStyle)value).ToString();
            }
            else if (destinationType == typeof(BorderStyle))
            {
                if (value is BWBorderElement)
                {
                    // Inset and outset borders are drawn 3D, the other lines as a single line.
                    ButtonBorderStyle s = ((BWBorderElement)value).bStyle;
                    return s == ButtonBorderStyle.None ? BorderStyle.None : s == ButtonBorderStyle.Inset || s == ButtonBorderStyle.Outset ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
                }
                else
                    return (ButtonBorderStyle)Enum.Parse(typeof(ButtonBorderStyle), value.ToString(), true);
            }
            else if (destinationType == typeof(BWBorderElement))
            {
                // Text is parsed with the same three-part rule, logging and NONE fallback as in
                // ConvertFrom; non-text values give null.
                if (value is String)
                {
                    try
                    {
                        BWBorderElement b = new BWBorderElement();

                        String[] s = value.ToString().Split(new char[] { ' ', ',', ';', ':' });
                        b.bStyle = (ButtonBorderStyle)Enum.Parse(typeof(ButtonBorderStyle), s[0], true);
                        b.bColor = (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(s[1]);
                        b.bWidth = (int)StyleUtils.trimNumeric(s[2]);

                        return b;
                    }
                    catch (Exception ex)
                    {
                        BWLog.warning("Styling fault", ex);
                        return BWBorderElement.NONE;
                    }
                }
            }
            return null;
        }
    }

    #endregion
}
