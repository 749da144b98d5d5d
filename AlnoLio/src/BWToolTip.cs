/*
 * Holds a tooltip's caption and body, taken from tth and ttb XML nodes or from constructor text,
 * and passes them to one shared tooltip implementation chosen by BWToolTipFactory. applyTo
 * refreshes _caption and _text from the nodes, then hands itself to the implementation, which
 * reports whether it accepted the target; when it does not, the toolbar buttons fall back to the
 * standard ToolTipText.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;

namespace AlnoLio
{
	// =========================================================================
	[XmlType(TypeName = "tooltip", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolTip
	{
		internal Boolean _showFooter = true;

		[XmlIgnore]
		[Description("tooltip header text"), DisplayName("Header")]
		public string Header
		{
			get => (tth != null) ? tth.InnerText.Trim() : string.Empty;
			// Replaces tth with a new fragment, so the text reaches _caption only on the next
			// applyTo.
			set => tth = XMLUtils.createXmlFrag(value, "bw:tth", "bw:t");
		}
		[XmlIgnore]
		[Description("tooltip body text"), DisplayName("Body")]
		public string Body
		{
			get => (ttb != null) ? ttb.InnerText.Trim() : string.Empty;
			set => ttb = XMLUtils.createXmlFrag(value, "bw:ttb", "bw:t");
		}

		[XmlAttribute("showFooter", DataType = "boolean"), DefaultValue(true)]
		public Boolean ShowFooter { get => _showFooter; set => _showFooter = value; }

		// caption
		[XmlAnyElement("tth", Namespace = CBWXLayout.BW_EHTML_NS)]
		[Browsable(false)]
		public System.Xml.XmlNode tth;

		// display body
		[XmlAnyElement("ttdb", Namespace = CBWXLayout.BW_EHTML_NS)]
		[Browsable(false)]
		public System.Xml.XmlNode ttdb;

		// body
		[XmlAnyElement("ttb", Namespace = CBWXLayout.BW_EHTML_NS)]
		[Browsable(false)]
		public System.Xml.XmlNode ttb;

		/// <summary>
		/// Set by applyTo from tth when that node exists; otherwise it keeps the constructor value
		/// or stays empty.
		/// </summary>
		[XmlIgnore]
		internal String _caption = String.Empty;

		[XmlIgnore]
		internal String _text = String.Empty;

		[XmlIgnore]
		internal String _disabledText = String.Empty;

		[XmlIgnore]
		public String type = "Info";

		/// <summary>
		/// Shared by every tooltip and resolved when the class is first used.
		/// </summary>
		private static IfcTooltip _impl = BWToolTipFactory.Default;

		// =====================================
		public BWToolTip()
		{
		}
		// =====================================
		public BWToolTip(String title, String text)
		{
			_caption = title;
			_text = text;
		}
		// =====================================
		public BWToolTip(System.Xml.XmlNode n, BWCtrl owner)
		{
			// Copies tth and ttb from n and applies them immediately to the owner's control, so
			// owner must already have _ctrl.
			XMLUtils.trySelectNode(n, ref tth, "tth");
			XMLUtils.trySelectNode(n, ref ttb, "ttb");
			applyTo(owner._ctrl);
		}
		// =====================================
		public static Boolean supportsTarget(Object o)
		{
			return _impl.supportsTarget(o);
		}
		// =====================================
		/// <summary>
		/// hack: allow tooltip on toolbarbuttons in process and session setting toolbars
		/// </summary>
		public static Boolean setStripItemTip(System.Windows.Forms.ToolStripItem ti, String txt)
		{
			if (ti == null) return false;
			if (BWToolTip.supportsTarget(ti))
			{
				ti.AutoToolTip = false;
				// A null title leaves _caption null, because no tth node exists to replace it.
				BWToolTip tip = new BWToolTip(null, txt);
				tip.applyTo(ti);
			}
			else
			{
				// default; not working on toolstripbutton
				ti.ToolTipText = txt;
			}
			// Returns true for any non-null item, whichever path was taken.
			return true;
		}
		// =====================================
		public Boolean applyTo(Object cc)
		{
			if (tth != null)
			{
				_caption = tth.InnerText.Trim();
				_caption = XMLUtils.renormalizeXMLText(_caption);
			}

			if (ttb != null)
			{
				_text = ttb.InnerText.Trim();
				_text = XMLUtils.renormalizeXMLText(_text);
			}

			// The implementation's result is returned; false tells callers to fall back to the
			// plain ToolTipText.
			if (_impl.supportsTarget(cc))
				return _impl.applyTo(cc, this);

			return false;
		}

		// =====================================
		public void show(Control c, int duration)
		{
			_impl.show(c, this, duration);
		}
		// =====================================
		public void revokeFrom(Control cc)
		{
			if (_impl != null) _impl.revokeFrom(cc);
		}
		// =====================================
		public void dispose()
		{
			// Only the XML nodes are released; the cached strings remain.
			tth = null;
			ttb = null;
		}
	} // BWToolTip

	// =========================================================================
	internal class BWToolTipFactory
	{
		private static IfcTooltip _def = null;
		public static IfcTooltip Default
		{
			get
			{
				// Chosen on first access and then kept: SkyBound when its init succeeds, otherwise
				// SystemImpl.
				if (_def == null)
				{
					if (SkyBound.init()) _def = new SkyBound();
					else _def = new SystemImpl();
				}
				return _def;
			}
		}
	}

} // AlnoLio
