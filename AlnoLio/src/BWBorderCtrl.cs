/*
 * Base for controls with a configurable border. The border is kept as text naming either a simple
 * style or a WinForms BorderStyle, and an extended border element, when present and not default,
 * replaces the native border and sets the inset.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

namespace AlnoLio
{
	public abstract class BWBorderCtrl : BWCtrl
	{
		public enum BWSimpleBorderStyle {none, flat, sunken};

		[XmlElement("xborder", Namespace = BWXmlNamespace.EXTENDED_HTML)]
		public BWExtBorder _eExtBorder;

		[XmlAttribute("borderref")]
		public string _borderref;

		[XmlIgnore]
        [Browsable(false)]
        protected virtual BorderStyle DefaultBorderStyle
		{
			get { return BorderStyle.Fixed3D; }
		}

		[Description("BorderStyle")]
		[Category("Misc")]
		[XmlIgnore]
		public BorderStyle Border
		{
			get
			{
				BWSimpleBorderStyle result = BWSimpleBorderStyle.none;
				// Simple names map by number: none, flat and sunken become None, FixedSingle and
				// Fixed3D; other text goes to BorderStyle parsing with DefaultBorderStyle as
				// fallback.
				if(!BWSysUtils.tryParseEnum<BWSimpleBorderStyle>(_border, ref result))
					return BWSysUtils.parseEnum<BorderStyle>(_border, DefaultBorderStyle);
				else
					return ((BorderStyle) result);
			}

			set
			{
				_border = value.ToString();
			}
		}

		protected string _border = null; // store the property already as String

		[XmlAttribute("border")]
        [Browsable(false)]
        public string XBorder
		{
			get { return _border; }
			set { _border = value;}
		}

		public override void preInitialize(CreateContext ctx, Control cc)
		{
			base.preInitialize(ctx, cc);

			// tries to lookup borders based on the given borderref
			// this is only a fallback. Shouldn't be needed normally
			if(_eExtBorder == null && _borderref != null)
				_eExtBorder = lookupBorder(_borderref);

			// A non-default extended border switches the native border off before the style is
			// read, so the style's border attribute cannot override it.
			if(!BWExtBorder.isDefault(_eExtBorder))
			{
				Border = BorderStyle.None;
				_eExtBorder.consolidateWidth();
			}
				

			if((_border == null) && (_style != null))
				_border = _style.getAttributeValue<String>("border", null);
                // Runs whether or not the style was read, pushing the resolved Border onto the
                // control.
                BWSysUtils.setProperty("BorderStyle", Border, cc);
		}

        [Browsable(false)]
        public Padding BorderInset
		{
			get
			{
				if(_eExtBorder != null)
				{
					// An extended border of width n insets n on every side; without one,
					// FixedSingle and Fixed3D inset 1 and None insets nothing.
					if(_eExtBorder._width == 1)
						return PD_1;
					else
						return new Padding(_eExtBorder._width);
				}
				else
				{
					switch(Border)
					{
						case BorderStyle.FixedSingle: return PD_1;
						case BorderStyle.Fixed3D: return PD_1;
					}
					return Padding.Empty;
				}
			}
		}

		private static Padding PD_1 = new Padding(1);

	}

}
