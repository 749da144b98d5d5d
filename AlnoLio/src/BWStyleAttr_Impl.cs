/*
 * Style attributes that keep a string form for XML and convert it lazily into a typed object. Each
 * attribute has a name, a target type (_dstType) and a StyleType choice tag. Subclasses set these
 * in their constructors and supply a converter that turns strings into the type and back. Width
 * values accept an integer with an optional trailing "px" or "pt". Fonts use a
 * "family,size[,styles]" text form written with invariant-style number formatting.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;

namespace AlnoLio {
	[Serializable]
	public class BWStyleAttr  {
		protected string _name;

		internal Type _dstType = typeof (string);
		internal BWConst.StyleType _sType = BWConst.StyleType.attr;
		protected string _val;
		protected Object _obj;

		[XmlText()]
		public virtual string Value {
			get { return _val; }
			set {
				_val = value;
				_obj = null;
			}
		}

		[XmlIgnore]
		public Object Object {
			get {
				// Converters here turn strings into the target type in ConvertTo, not ConvertFrom;
				// a converter returning null leaves the cache empty, so conversion is retried on
				// every read.
				if (_obj == null) _obj = getTypeConverter().ConvertTo(_val,_dstType);
				return _obj;
			}
			set {
				_obj = value;
				// Assigning null clears only the cache; _val keeps its old text, so the next read
				// converts that text again.
				if (value != null) {
					_val = getTypeConverter().ConvertToString(value);
				}
			}
		}

		public static T valueOf<T>(BWStyleAttr attr, T def) {
			if (attr != null) return attr.getValue<T>(def);
			else return def;
		}

		/// <summary>
		/// A failed conversion or cast returns def: a width whose text is "abc" converts to null
		/// and unboxing that to int throws, giving def. For reference types a null result is
		/// returned as null.
		/// </summary>
		public T getValue<T>(T def) {
			try {
				return (T) Object;
			}
			catch( Exception) {}
			return def;
		}

		public object Clone() {
			return this.MemberwiseClone() ;
		}

		protected virtual TypeConverter getTypeConverter() {
			// TypeDescriptor honours the [TypeConverter] attribute on the subclass, so an element
			// type without an override still finds its converter.
			return TypeDescriptor.GetConverter(this);
		}
		public string getName() {
			return _name;
		}
	}

	[Serializable]
	public class BWStyleElement : BWStyleAttr {
		[XmlIgnore]
		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		[XmlIgnore]
		public string Text {
			// Unlike Value, setting Text leaves any cached Object in place.
			get { return _val; }
			set { _val = value; }
		}
	}

	[Serializable]
	[ TypeConverter(typeof(BWInt32Converter))]
	public class BWWidthElement : BWStyleElement {
		public BWWidthElement() {
			_name = "width";
			_dstType = typeof(int);
		}
		protected override TypeConverter getTypeConverter() {
			return BWInt32Converter.Default;
		}
	}

	class BWInt32Converter : Int32Converter {
		internal static BWInt32Converter Default = new BWInt32Converter();
		static Type[] typeCons = new Type[] { typeof(string), typeof(int) };
		static string[] pelDims = { "px","pt"};

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			foreach(Type t in typeCons) {
				if (t == destinationType) return true;
			}
			return false;
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if (destinationType == typeof(string)) {
				if (value is int) {
					return string.Format("{0}", value);
				}
			}
			else if (destinationType == typeof(int)) {
				// "12" parses directly; otherwise a trailing "px" or "pt" (any case) is stripped
				// and the rest parsed, so "12PT" gives 12 and "12em" gives null. Both suffixes are
				// two characters, hence Length - 2.
				string str = value.ToString();
				int iv;
				if (Int32.TryParse(value.ToString(), out iv)) {
					return iv;
				}
				else {
					foreach(string dim in pelDims) {
						if (str.EndsWith(dim,true,CultureInfo.CurrentCulture)) {
							if (Int32.TryParse(str.Substring(0, str.Length - 2), out iv))
								return iv;
						}
					}
				}
			}
			return null;
		}
	}

	[Serializable]
	[TypeConverter(typeof(BWFontConverter))]
	public class BWFontElement : BWStyleElement {
		public BWFontElement() {
			_name = "font";
			_dstType = typeof(Font);
			_sType = BWConst.StyleType.font;
		}
		public BWFontElement(Font f) : this() { Object = f; }

		public static Font Parse(string val, Font def) {
			// Parses a string through a throwaway element, so a bad string gives def instead of
			// throwing.
			BWFontElement fElem = new BWFontElement();
			fElem.Value = val;
			return fElem.getValue<Font>(def);
		}

		protected override TypeConverter getTypeConverter() {
			return BWFontConverter.Default;
		}
	}

	class BWFontConverter : FontConverter {
		internal static BWFontConverter Default = new BWFontConverter();
		static Type[] typeCons = { typeof(string), typeof(Font) };
		static CultureInfo ci = CultureInfo.GetCultureInfo("en-US");

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			foreach(Type t in typeCons) {
				if (t == destinationType) return true;
			}
			return false;
		}

		/// <summary>
		/// A font becomes "family,size" or "family,size,styles" with en-US number formatting. Style
		/// flags printed as "Bold, Italic" are rejoined with spaces, giving "Arial,9.75,Bold
		/// Italic" rather than an extra comma.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if (destinationType == typeof(string)) {
				if (value is Font) {
					Font f =(Font) value; 
					if (f.Style == FontStyle.Regular) {
						return string.Format(ci, "{0},{1}",f.FontFamily.Name,f.Size);
					}
					else {
						string s = string.Join(" ",f.Style.ToString().Split(new char[] {',',' '},StringSplitOptions.RemoveEmptyEntries));
						return string.Format(ci, "{0},{1},{2}",f.FontFamily.Name,f.Size,s);
					}
				}
			}
			else if (destinationType == typeof(Font)) {
				// The reverse splits on ',' or ';', parses the size with invariant format, and
				// turns spaces in the style back into ", " for flag parsing. "Arial,9.75,Bold
				// Italic" therefore yields Arial 9.75 Bold|Italic.
				string[] sa = value.ToString().Split(new char[] {',',';'});
				if (sa.Length > 1) {
					string family = sa[0];
					float sz =  float.Parse(sa[1], NumberFormatInfo.InvariantInfo);
					FontStyle st = sa.Length > 2 ? (FontStyle) Enum.Parse(typeof(FontStyle), sa[2].Replace(" ",", "), true) : FontStyle.Regular;
					return BWFontFactory.create(family,sz,st);
				}
				else {
					// A single token is first tried as a SystemFonts name, then handed to the base
					// FontConverter string parsing.
					Object o = SystemFonts.GetFontByName(value.ToString());
					if (o == null) o = ConvertFromString(value.ToString());
					return o;
				}
			}
			return null;
		}
	}
	
	[Serializable]
	[TypeConverter(typeof(BWFontStyleConverter))]
	public class BWFontStyleElement : BWStyleElement {
		public BWFontStyleElement() { 
			_name = "fontstyle";
			_dstType = typeof(FontStyle);
			_sType = BWConst.StyleType.fontstyle;
		}
		public BWFontStyleElement(FontStyle s) : this() { Object = s; }
		protected override TypeConverter getTypeConverter() {
			return BWFontStyleConverter.Default;
		}

	}
}
