/*
 * A scrollbar control described in XML. Its direction, range, value and page size are serialized
 * attributes, the direction picks a horizontal or vertical WinForms bar, and preInitialize copies
 * the stored values onto that bar. Scroll events are routed to processEvent with the scroll type
 * and current value as parameters, and the setRange and setValue commands change the live bar.
 */
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWScrollbar : BWCtrl
	{
		#region XML
		protected ScrollDir _sDir = ScrollDir.vertical;

		[XmlAttribute("direction")]
		[System.ComponentModel.Browsable(false)]
		public virtual string SDirection
		{
			get { return Direction.ToString(); }
			set { Direction = BWSysUtils.parseEnum(value, ScrollDir.vertical); }
		}

		[XmlIgnore]
		public virtual ScrollDir Direction
		{
			get { return _sDir; }
			// The direction is fixed once a control exists, since the bar type is chosen from it.
			set { if (_ctrl == null) _sDir = value; }
		}

		/// <summary>
		/// Defaults are a range of 0 to 100, value 0 and page 1, matching the DefaultValue
		/// attributes so that default values are not written.
		/// </summary>
		protected int _min = 0;
		protected int _max = 100;
		protected int _val = 0;
		protected int _page = 1;

		[System.ComponentModel.Description("Minimum")]
		[System.ComponentModel.Category("Misc")]
		[XmlAttribute("min", DataType = "int")]
		[System.ComponentModel.DefaultValue(0)]
		public int MinVal
		{
			get { return _min; }
			set { _min = value; }
		}
		[System.ComponentModel.Description("Maxmum")]
		[System.ComponentModel.Category("Misc")]
		[XmlAttribute("max", DataType = "int")]
		[System.ComponentModel.DefaultValue(100)]
		public int MaxVal
		{
			get { return _max; }
			set { _max = value; }
		}
		[System.ComponentModel.Description("Value")]
		[System.ComponentModel.Category("Misc")]
		[XmlAttribute("val", DataType = "int")]
		[System.ComponentModel.DefaultValue(0)]
		public int Value
		{
			get { return _val; }
			set { _val = value; }
		}
		[System.ComponentModel.Description("Large Change")]
		[System.ComponentModel.Category("Misc")]
		[XmlAttribute("page", DataType = "int")]
		[System.ComponentModel.DefaultValue(1)]
		public int Page
		{
			get { return _page; }
			set { _page = value; }
		}
		#endregion

		public enum ScrollDir
		{
			vertical,
			horizontal
		}

		public BWScrollbar()
		{
		}

		public override System.Type getCtrlType(ClientMode mode)
		{
			switch (_sDir)
			{
				case ScrollDir.horizontal: return typeof(HScrollBar);
				case ScrollDir.vertical:
				default: return typeof(VScrollBar);
			}
		}

		private ScrollBar getCtrl()
		{
			return (ScrollBar)_ctrl;
		}

		#region Initialize
		public override void preInitialize(CreateContext ctx, Control c)
		{
			base.preInitialize(ctx, c);
			var ctrl = getCtrl();
			ctrl.Minimum = _min;
			ctrl.Maximum = _max;
			// Value is set last because a bar rejects a value outside Minimum..Maximum: with min
			// 10, max 200 and val 150, setting Value before Maximum would still meet the default
			// maximum of 100 and throw.
			ctrl.Value = _val;
			ctrl.LargeChange = _page;
		}

		public override void postInitialize(CreateContext ctx)
		{
			base.postInitialize(ctx);
		}

		private void setValue(int val, bool notify)
		{
			BWSysEvtFilter.filter(!notify, this, new MethodInvoker(() => { getCtrl().Value = val; }), "*");
		}
		#endregion

		#region Events
		internal enum EventsSpec
		{
			none,
			onScroll
		};

		public override void initEvents()
		{
			base.initEvents();
			supportedEvents.Add(new BWEvent(EventsSpec.onScroll, "Scroll"));
		}

		public override bool initEvent(BWEvent evt)
		{
			var baseRes = base.initEvent(evt);
			var eventSpec = BWSysUtils.parseEnum(evt.Name, EventsSpec.none);
			switch (eventSpec)
			{
				case EventsSpec.onScroll:
					// Each Scroll event of the bar is forwarded to processEvent together with its
					// ScrollEventArgs.
					return evt.addHandler(this, evt._sysName, new ScrollEventHandler(
						(object o, ScrollEventArgs e) => { processEvent(evt, e); }));
			}
			return baseRes;
		}

		public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
		{
			if (arg is ScrollEventArgs)
			{
				var sargs = arg as ScrollEventArgs;
				// Scroll arguments add the raw type and one flag each for end, thumb tracking,
				// first and last; @val is added for any argument, read from the bar itself.
				resolveEventParam(args, "@type", sargs.Type);
				resolveEventParam(args, "@endscroll", sargs.Type == ScrollEventType.EndScroll);
				resolveEventParam(args, "@tracking", sargs.Type == ScrollEventType.ThumbTrack);
				resolveEventParam(args, "@first", sargs.Type == ScrollEventType.First);
				resolveEventParam(args, "@last", sargs.Type == ScrollEventType.Last);
			}
			resolveEventParam(args, "@val", getCtrl().Value);
			return base.getEventParams(ctrl, evt, arg, args);
		}
		#endregion

		#region Commands
		public void cmd_setRange(XmlNode cmd, XmlNodeList cmdParams)
		{
			XmlNode arg = null;
			// Each of min, max and page is optional, and only the ones present are changed; they
			// change the live bar, not the serialized fields.
			if (XMLUtils.trySelectNode(cmd, ref arg, "min"))
				getCtrl().Minimum = XMLUtils.getNumValue(arg, 0);
			if (XMLUtils.trySelectNode(cmd, ref arg, "max"))
				getCtrl().Maximum = XMLUtils.getNumValue(arg, 100);
			if (XMLUtils.trySelectNode(cmd, ref arg, "page"))
				getCtrl().LargeChange = XMLUtils.getNumValue(arg, 1);
		}

		public void cmd_setValue(XmlNode cmd, XmlNodeList cmdParams)
		{
			XmlNode arg = null;
			// Without a val child nothing happens; with one, setValue runs with notify false.
			if (XMLUtils.trySelectNode(cmd, ref arg, "val"))
				setValue(XMLUtils.getNumValue(arg, 0), false);
		}
		#endregion
	}
}
