/*
 * An XML-serializable style holds an id, a select string and an attribute list (colors, font
 * parts, padding, width, borders, generic attrs), plus an optional gradient-brush node. attr and
 * StyleTypeArray are parallel arrays: StyleTypeArray[i] is the XmlChoiceIdentifier telling the
 * serializer which element name attr[i] is written as. addAttr, mergeWith and the copy methods
 * keep them the same length. Styles are built from controls or objects by reflection, combined by
 * overlaying later styles on earlier ones, and pushed back onto targets by writing properties
 * through reflection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

namespace AlnoLio {

	[Serializable]
	[XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML, TypeName = "style"), XmlRoot("style", Namespace = BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
	public class BWStyle {
		[ XmlAttribute] public string id;
		[ XmlAttribute] public string select;

		/// <summary>
		/// Must stay index-aligned with attr; deepCopyWithout and mergeWith read StyleTypeArray[i]
		/// as the type of attr[i].
		/// </summary>
		[XmlIgnore] public BWConst.StyleType[] StyleTypeArray;
		[XmlChoiceIdentifier("StyleTypeArray")]
		[XmlElement("color", typeof(BWColorElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("backgroundcolor", typeof(BWBackColorElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("padding", typeof(BWPaddingElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]		
		[XmlElement("width", typeof(BWWidthElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("font", typeof(BWFontElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("fontstyle", typeof(BWFontStyleElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("fontsize", typeof(BWFontSizeElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("fontfamily", typeof(BWFontFamilyElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("border", typeof(BWBorderElement), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("borderleft", typeof(BWBorderElementLeft), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("bordertop", typeof(BWBorderElementTop), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("borderright", typeof(BWBorderElementRight), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[XmlElement("borderbottom", typeof(BWBorderElementBottom), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		[ XmlElement("attr", typeof(BWGenericStyleAttr), Namespace = BWXmlNamespace.EXTENDED_HTML)]
		public BWStyleAttr[] attr;

		/// <summary>
		/// Raw XML for the gradient background; createBrush reads its c0, c1 and angle children.
		/// </summary>
		[ XmlAnyElement("backbrush")] public XmlNode _backBrush;

        public static BWStyle NULL_STYLE = new BWStyle();
		/// <summary>
		/// Scratch list shared by every instance; deepCopy and deepCopyWithout lock it while they
		/// use it.
		/// </summary>
		private static ArrayList cpyList = new ArrayList();

		[XmlIgnore]
		public Color Foreground {
			get { return BWStyleAttr.valueOf<Color>(getAttribute("color"), Color.Empty); }
			// Creates the color attribute on first assignment; setting Object also rewrites its
			// string Value through the attribute's converter.
			set {
				BWStyleAttr fcAttr = getAttribute("color");
				if (fcAttr == null) fcAttr = addAttr(new BWColorElement());
				fcAttr.Object = value;
			}
		}

		[XmlIgnore]
		public Color Background {
			get { return BWStyleAttr.valueOf<Color>(getAttribute("backgroundcolor"), Color.Empty); }
			set {
				BWStyleAttr bcAttr = getAttribute("backgroundcolor");
				if (bcAttr == null) bcAttr = addAttr(new BWBackColorElement());
				bcAttr.Object = value;
			}
		}

		[ XmlIgnore]
		public Font Font {
			get { return BWStyleAttr.valueOf<Font>(getAttribute("font"),null); }
			set {
				BWStyleAttr ftAttr = getAttribute("font");
				if (ftAttr == null) ftAttr = addAttr(new BWFontElement());
				ftAttr.Object = value;
			}
		}

		[ XmlIgnore]
		public int FontSize {
			// Yields 0 when there is no fontsize attribute or its value can't be read as an int.
			get { return BWStyleAttr.valueOf<int>(getAttribute("fontsize"), 0); }
			set {
				BWStyleAttr szAttr = getAttribute("fontsize");
				if (szAttr == null) szAttr = addAttr(new BWFontSizeElement());
				szAttr.Object = value;
			}
		}

		[ XmlIgnore]
		public FontStyle FontStyle {
			get { return BWStyleAttr.valueOf<FontStyle>(getAttribute("fontstyle"), FontStyle.Regular); }
			set {
				BWStyleAttr stAttr = getAttribute("fontstyle");
				if (stAttr == null) stAttr = addAttr(new BWFontStyleElement());
				stAttr.Object = value;
			}
		}		
		
		[XmlIgnore]
		public int _numBorders = 0;

		public BWStyle() {}
		public BWStyle(string id) {
			this.id = id;
		}

		/// <summary>
		/// Adds color, background and font attributes first so initFrom has entries to fill from
		/// the control.
		/// </summary>
		public BWStyle(Control cc) {
			addAttr(new BWColorElement());
			addAttr(new BWBackColorElement());
			addAttr(new BWFontElement());			
			initFrom(cc);
		}
		
		/// <summary>
		/// Unlike deepCopy, builds the copy by serializing this style to a string and deserializing
		/// it.
		/// </summary>
		public BWStyle clone() {
			string s = BWSysUtils.serialize(this);
			return BWSysUtils.deserialize<BWStyle>(s);
		}

		public static void resetDefaults(BWElement e) {
			if (e._ctrl != null) {
				// Each is set to null through reflection; for the Color properties that gives
				// Color.Empty, so the control falls back to ambient values.
				string[] propNames = { "BackColor","ForeColor","Font"};
				foreach(string prop in propNames) {
					applyProp(e._ctrl, prop, null);
				}
			}
		}
		
		public static bool drawStyleBorders(BWStyle s, Graphics g, Rectangle r) {
			if (s == null) return false;
			BWBorderElement[] be = s.getBorderElems();
			// getBorderElems gives left, top, right, bottom, the same side order
			// ControlPaint.DrawBorder takes; with no border attribute at all it returns null and
			// nothing is drawn.
			if (be != null && be.Length == 4) {
				ControlPaint.DrawBorder(g, r,
					be[0].bColor, be[0].bWidth, be[0].bStyle, be[1].bColor, be[1].bWidth, be[1].bStyle,
					be[2].bColor, be[2].bWidth, be[2].bStyle, be[3].bColor, be[3].bWidth, be[3].bStyle);
				return true;
			}
			else return false;
		}

		public static BWStyle create(BWStyle s0, string id, Control cc) {
			// Attributes already in s0 win; only missing color, background and font are added and
			// filled from the control.
			BWStyle st = s0 != null ? s0.deepCopy() : new BWStyle();
			st.id = id;
			BWStyleAttr at = st.getAttribute("color");
			if (at == null) {
				st.addAttr(new BWColorElement());
				StyleUtils.setProperty(st, "color", cc.ForeColor);
			}
			at = st.getAttribute("backgroundcolor");
			if (at == null) {
				st.addAttr(new BWBackColorElement());
				StyleUtils.setProperty(st, "backgroundcolor", cc.BackColor);
			}
			at = st.getAttribute("font");
			if (at == null) {
				st.addAttr(new BWFontElement());
				StyleUtils.setProperty(st, "font", cc.Font);
			}
			return st;
		}

		public static BWStyle create(BWStyle s0, object source) {
			// Works on any object: properties are found by name with ignoreCase set, and a source
			// lacking ForeColor, BackColor or Font just gets no attribute for it. Unlike the
			// overload taking a Control, the id is left as s0 had it.
			PropertyDescriptorCollection pa = TypeDescriptor.GetProperties(source);
			PropertyDescriptor pd;

			BWStyle st = s0 != null ? s0.deepCopy() : new BWStyle();
			BWStyleAttr at = st.getAttribute("color");
			if (at == null) {
				pd = pa.Find("ForeColor",true);
				if (pd != null) {
					st.addAttr(new BWColorElement());
					StyleUtils.setProperty(st, "color", pd.GetValue(source));
				}
			}
			at = st.getAttribute("backgroundcolor");
			if (at == null) {
				pd = pa.Find("BackColor", true);
				if (pd != null) {
					st.addAttr(new BWBackColorElement());
					StyleUtils.setProperty(st, "backgroundcolor",pd.GetValue(source));
				}
			}
			at = st.getAttribute("font");
			if (at == null) {
				pd = pa.Find("Font", true);
				if (pd != null) {
					st.addAttr(new BWFontElement());
					StyleUtils.setProperty(st, "font", pd.GetValue(source));
				}
			}
			return st;
		}



		public Brush createBrush(int w, int h) {
			if (_backBrush != null) {
				// A size of zero or less would give the gradient an empty rectangle, so each side
				// is raised to at least 1.
				if (!(w > 0)) w = 1;
				if (!(h > 0)) h = 1;
				// Colors are HTML color strings in the c0 and c1 children, defaulting to "Gray";
				// the angle defaults to 45 degrees.
				return new LinearGradientBrush(new Rectangle(0,0,w,h),
					ColorTranslator.FromHtml(XMLUtils.getNodeValue(XMLUtils.selectNode(_backBrush, new string[] {"c0"}),"Gray")),
					ColorTranslator.FromHtml(XMLUtils.getNodeValue(XMLUtils.selectNode(_backBrush, new string[] {"c1"}),"Gray")),
					(float)XMLUtils.getNumValue(XMLUtils.selectNode(_backBrush, new string[] {"angle"}), 45));
			}
			else return null;
		}

		public BWStyle deepCopy() {
			BWStyle cStyle = new BWStyle(this.id);
			cStyle.select = this.select;

			// The brush node is shared with the copy, not cloned.
			cStyle._backBrush = this._backBrush;
			lock(cpyList) {
				if (attr != null) {
					cpyList.Clear();
					foreach(BWStyleAttr a in attr) {
						// Each attribute is copied with MemberwiseClone, so a cached converted
						// object such as a Font is shared between original and copy.
						cpyList.Add(a.Clone());
					}
					cStyle.attr = (BWStyleAttr[]) cpyList.ToArray(typeof(BWStyleAttr));
				} 
				if (StyleTypeArray != null) {
					cpyList.Clear();
					foreach(BWConst.StyleType s in StyleTypeArray) {
						cpyList.Add(s);
					}
					cStyle.StyleTypeArray = (BWConst.StyleType[]) cpyList.ToArray(typeof(BWConst.StyleType));
				}
			}
			return cStyle;
		}

		/// <summary>
		/// Drops every attribute whose StyleType is listed. Since BWWidthElement keeps the default
		/// StyleType.attr, excluding attr also removes width and every generic attr entry. With no
		/// excludes this is a full copy.
		/// </summary>
		public BWStyle deepCopyWithout(params BWConst.StyleType[] excludes) {
			BWStyle cStyle = new BWStyle(this.id);
			cStyle.select = this.select;
			cStyle._backBrush = this._backBrush;
			bool[] flags = null;

			lock(cpyList) {
				if (StyleTypeArray != null) {
					flags = new bool[StyleTypeArray.Length];
					cpyList.Clear();
					for(int i=0; i < StyleTypeArray.Length; i++) {
						flags[i] = true;
						BWConst.StyleType s = StyleTypeArray[i];
						for(int j=0; j < excludes.Length;j++) {
							if (excludes[j] == s) {
								flags[i] = false;
								break;
							}
						}
						if (flags[i]) cpyList.Add(s);
					}
					cStyle.StyleTypeArray = (BWConst.StyleType[]) cpyList.ToArray(typeof(BWConst.StyleType));
				}  
				if (attr != null) {
					cpyList.Clear();
					for(int i=0;i < attr.Length;i++) {
						// flags is indexed by attribute position, which is why the parallel arrays
						// must line up; when StyleTypeArray is null every attribute is kept.
						if (flags == null || flags[i]) cpyList.Add(attr[i].Clone());
					}
					cStyle.attr = (BWStyleAttr[]) cpyList.ToArray(typeof(BWStyleAttr));
				}
			}
			return cStyle;
		}

		public void initFrom(Control cc) {
			StyleUtils.setProperty(this, "color", cc.ForeColor);
			StyleUtils.setProperty(this, "backgroundcolor", cc.BackColor);
			StyleUtils.setProperty(this, "font", cc.Font);
			StyleUtils.setProperty(this, "padding", cc.Padding);
		}

		public BWStyleAttr addAttr(BWStyleAttr a) {
			// Grows both arrays by one on every call and returns the added attribute, which the
			// property setters rely on to assign its value straight away.
			int cnt;
			if (attr == null) {
				cnt = 0;
				attr = new BWStyleAttr[1];
				StyleTypeArray = new BWConst.StyleType[1];
			}
			else {
				cnt = attr.Length;
				BWStyleAttr[] ab = new BWStyleAttr[cnt + 1];
				Array.Copy(attr,ab,cnt);
				attr = ab;

				BWConst.StyleType[] abt = new BWConst.StyleType[cnt + 1];
				Array.Copy(StyleTypeArray,abt,cnt);
				StyleTypeArray = abt;
			}
			attr[cnt] = a;
			StyleTypeArray[cnt] = a._sType;

			return a;
		}

		public BWStyleAttr getAttribute(string name) {
			if (attr != null) {
				foreach(BWStyleAttr at in attr) {
					// Case-insensitive and first match wins, so a later attribute with the same
					// name is never seen.
					if (BWSysUtils.equalsIgnoreCase(at.getName(), name)) return at;
				}
			}
			return null;
		}
		public T getAttributeValue<T>(string name, T def) {
			BWStyleAttr at = getAttribute(name);
			if (at != null) {
				try {
					TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
					// Uses the stock converter for T on the raw string, not the attribute's own
					// converter: a width of "12px" read as int fails in Int32Converter and def is
					// returned.
					return (T) tc.ConvertFrom(at.Value);
				}
				catch (Exception) {}
			}
			return def;
		}

		public static BWStyle create(BWElement e) {
			return BWStyleFactory.create(e);
		}

		
		public static BWStyle combine(params BWStyle[] styles) {
			// Later styles override earlier ones and the result takes the last style's id. For
			// (a,b,c), a is copied, b is overlaid on the copy, then c is overlaid in place, so a
			// itself is never modified.
			if (styles.Length == 0)  {
				return null;
			}
			else if (styles.Length == 1) {
				return styles[0].deepCopy();
			}
			else {
				BWStyle s = styles[0].mergeWith(styles[1],true);
				for(int idx=2; idx < styles.Length;idx++) s = s.mergeWith(styles[idx],false);
				return s;
			}
		}

		/// <summary>
		/// For each attribute of s, a same-named one in st takes s's string value and keeps its own
		/// converter; otherwise a clone is appended with s's matching StyleType. When s is null, st
		/// is returned without changing its id; otherwise it takes s.id. With copy false, this
		/// style itself is changed.
		/// </summary>
		public BWStyle mergeWith(BWStyle s, bool copy) {
			BWStyle st = copy ? deepCopy() : this;
			if (s == null) return st;

			if (s.attr != null) {
				for(int j=0;j<s.attr.Length;j++) {
					BWStyleAttr a = s.attr[j];
					BWStyleAttr stAttr = st.getAttribute(a.getName());
					if (stAttr != null) {
						stAttr.Object = null;
						stAttr.Value = a.Value;
					}
					else {
						BWStyleAttr[] na;
						if (st.attr != null) {
							na = new BWStyleAttr[st.attr.Length+1];
							Array.Copy(st.attr, na, st.attr.Length);
							stAttr = (BWStyleAttr) a.Clone();
							na[na.Length-1] = stAttr;
						}
						else {

							na = new BWStyleAttr[] { (BWStyleAttr) a.Clone() };
						}				
						st.attr = na;
						BWConst.StyleType[] ns;
						if (st.StyleTypeArray != null) {
							ns = new BWConst.StyleType[st.StyleTypeArray.Length+1];
							Array.Copy(st.StyleTypeArray, ns, st.StyleTypeArray.Length);
							ns[ns.Length-1] = s.StyleTypeArray[j];
						}
						else {
							ns = new BWConst.StyleType[] { s.StyleTypeArray[j] };
						}
						st.StyleTypeArray = ns;
					}
				}
			}
			st.id = s.id;
			return st;
		}

		public static bool applyProp(Object target, BWStyleAttr attr) {
			// The attribute's name is used as the exact, case-sensitive property name; if the
			// target has no writable property of that name, nothing is set and false is returned.
			Object val = BWStyleAttr.valueOf<Object>(attr, null);
			if (val != null) return applyProp(target, attr.getName(), val);
			else return false;
		}

		public static bool applyProp(Object target, string name, Object val) {
			PropertyInfo prop = target.GetType().GetProperty(name);
			if (prop != null && prop.CanWrite)  {
				prop.SetValue(target, val, null);
				return true;
			}
			else return false;
		}
		
		public BWBorderElement[] getBorderElems() {
			BWStyleAttr at = getAttribute("border");
			BWStyleAttr l = getAttribute("borderleft");
			BWStyleAttr t = getAttribute("bordertop");
			BWStyleAttr r = getAttribute("borderright");
			BWStyleAttr b = getAttribute("borderbottom");
			// A "border" attribute is the default for all four sides and each side attribute
			// overrides it. With border and bordertop set, top comes from bordertop and the other
			// three from border; a side with neither gets BWBorderElement.NONE.
			if (at == null && l == null && t == null && r == null && b == null) return null;

			// Fills the shared static BWBorderElement.BEA array instead of allocating one, so each
			// call overwrites what an earlier caller got back.
			BWBorderElement[] ba = BWBorderElement.BEA;
			BWBorderElement val = BWStyleAttr.valueOf<BWBorderElement>(at, BWBorderElement.NONE);
			int i;
			ba[i=0] = BWStyleAttr.valueOf<BWBorderElement>(l, val);
			ba[++i] = BWStyleAttr.valueOf<BWBorderElement>(t, val);
			ba[++i] = BWStyleAttr.valueOf<BWBorderElement>(r, val);
			ba[++i] = BWStyleAttr.valueOf<BWBorderElement>(b, val);
			return ba;
		}

		/// <summary>
		/// Each non-null name is the target property that receives the matching style value, set
		/// only when StyleUtils.getProperty reports one.
		/// </summary>
		public void applyTo(object target, string pc, string pbc, string pf, string pp = null) {
			object val = null;
			if (pc != null && StyleUtils.getProperty(this, "color", ref val)) applyProp(target, pc, val);
			if (pbc != null && StyleUtils.getProperty(this, "backgroundcolor", ref val)) applyProp(target, pbc, val);
			if (pf != null && StyleUtils.getProperty(this, "font", ref val)) applyProp(target, pf, val);
			if (pp != null && StyleUtils.getProperty(this, "padding", ref val)) applyProp(target, pp, val);
		}

		public void applyTo(object target) {
			// Font is passed as null here and handled by applyFont, so fontstyle, fontfamily and
			// fontsize are combined with the target's current font.
			applyTo(target, "ForeColor", "BackColor", null, "Padding");
			applyFont(target);
		}

		private bool applyFont(object target) {
			PropertyInfo prop = target.GetType().GetProperty("Font");
			if (prop != null) {
				Font f = (Font)prop.GetValue(target, null);
				if (applyFont(this, ref f)) {
					prop.SetValue(target, f, null);
				}
				// Returns true whenever the target has a Font property, even if the style changed
				// nothing.
				return true;
			}
			else return false;
		}

		/// <summary>
		/// A font attribute replaces the whole font, keeping curFnt if it can't be converted.
		/// Style, family and size attributes then override their own part, taking the rest from the
		/// current font. From Arial 9.75 Bold with only fontsize 12, the result is Arial 12 Bold.
		/// Size is truncated to int, so a style with just fontstyle turns 9.75 into 9. curFnt must
		/// be non-null when any of the three is present.
		/// </summary>
		public static bool applyFont(BWStyle s, ref Font curFnt) {
			if (s == null) return false;
			bool applied = false;
			BWFontElement fe = (BWFontElement) s.getAttribute("font");
			if (fe != null) {
				curFnt = fe.getValue<Font>(curFnt);
				applied = true;
			}

			BWStyleAttr fse,ffe,fsie;
			fse = s.getAttribute("fontstyle");
			ffe = s.getAttribute("fontfamily");
			fsie = s.getAttribute("fontsize");
			if (fse != null ||  ffe != null  || fsie != null) {
				int sz = BWStyleAttr.valueOf<int>(fsie, (int) curFnt.Size);
				FontStyle fs = BWStyleAttr.valueOf<FontStyle>(fse,curFnt.Style);
				FontFamily fam = BWStyleAttr.valueOf<FontFamily>(ffe, curFnt.FontFamily);
				curFnt = BWFontFactory.create(fam,sz,fs);
				applied = true;
			}

			return applied;
		}

		/// <summary>
		/// Any existing binding for prop to another source is replaced by one binding the control
		/// property to this style's property of the same name.
		/// </summary>
		private bool bindProperty(Control cc, string prop) {
			Binding binding = cc.DataBindings[prop];
			if (binding != null) {
				if (binding.DataSource == this) return true;
				else cc.DataBindings.Remove(binding);
			}
			cc.DataBindings.Add(prop,this,prop);
			return true;
		}
	}
}
