/*
 * Binds a WinForms check box to an XML-described element. Serialized attributes fill the private
 * fields, preInitialize pushes them onto the BWCheckBoxCtrl, and from then on the properties read
 * and write the live control. Boxes that share a group name behave like radio buttons: checking
 * one clears the others under the same BWPortlet, and a click cannot uncheck a grouped box. Server
 * commands set the state, tri-state mode and alignment, and the statechange and statechanged
 * events pass Click and CheckStateChanged on with @checked and @checkstate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;


namespace AlnoLio
{
	internal class BWCheckboxC {
		public const string CBA_THREE_STATE = "tri";
		public const string CBA_CHECK_STATE = "checkstate";
	}

	public class BWCheckbox : BWTextCompound
	{
		private CheckState _checkstate = CheckState.Unchecked;
		private bool _tri = false;

		[XmlAttribute("group")]
		public string Group {
			get { return _group; } 
			set { _group = value; }
		}

		[System.ComponentModel.Browsable(false)]
		[XmlAttribute("checkstate")]
		public string	ICheckState {
			// Unchecked gives null, so the attribute is left out of the XML; any other state is
			// written by its enum name, such as "Checked".
			get		{ return TCheckState == CheckState.Unchecked ? null : TCheckState.ToString (); }
			set
			{
				// A value that does not parse keeps the current stored state instead of resetting
				// it.
				TCheckState = BWSysUtils.parseEnum<System.Windows.Forms.CheckState>(value, _checkstate);
			}
		}
		[XmlIgnore]
		[System.ComponentModel.Description("box check state")]
		[System.ComponentModel.DisplayName("CheckState")]
		public System.Windows.Forms.CheckState TCheckState
		{
			get {
				// Once the control exists it holds the state, because user clicks change it
				// without touching _checkstate.
				if (_ctrl != null)
					return getCtrl().CheckState;
        else
				  return _checkstate;
			}
			set { 
				// The field is kept even with a live control so preInitialize can replay it;
				// setCheckState applies it without notification.
				_checkstate = value; 
				if (_ctrl != null)
					setCheckState(_checkstate, false);
			}
		}

		[System.ComponentModel.Description("enable tri state mode")]
		[System.ComponentModel.DisplayName("ThreeState")]
		[XmlIgnore]
		public bool	ThreeState {
			get {
				if (_ctrl != null)
					return getCtrl().ThreeState;
				else
					return _tri;
			}
			set { 
				_tri = value;
				if (_ctrl != null)
					getCtrl().ThreeState = value;
			}
		}

		[System.ComponentModel.Browsable(false)]
		[XmlAttribute("tri", DataType="string")]
		public string	XThreeState {
			// Reads the field rather than the control; false is written as a missing attribute.
			get		{ return _tri ? System.Boolean.TrueString : null; }
			// Boolean.Parse accepts only "true" or "false" in any case and throws on anything
			// else.
			set
			{	ThreeState = Boolean.Parse(value);
			}
		}
		private string _group;

		public BWCheckbox()	{	
		}

		private BWCheckBoxCtrl getCtrl() {
			return _ctrl as BWCheckBoxCtrl;
		}

		public override Type getCtrlType(ClientMode mode) {
			return typeof(BWCheckBoxCtrl);
		}

		// initialize the control with the attributes
		public override void preInitialize(CreateContext ctx, Control c) {
			base.preInitialize(ctx, c);
			// ThreeState must come first, because setCheckState turns Indeterminate into Unchecked
			// on a control without three-state mode.
			ThreeState = _tri;
			TCheckState = _checkstate;
			TTextAlign = _textAlign;
		}

		public override void initElement(Control c) {
			base.initElement(c);
			BWCheckBoxCtrl cb = (BWCheckBoxCtrl)c;
			cb.UseMnemonic = true;
    	// for check group - uncheck all other checkboxes within current group
			if (!string.IsNullOrEmpty(_group)) {
				// CheckOnly makes BWCheckBoxCtrl.OnClick ignore clicks on a checked box, so a
				// grouped box is cleared only by checking another.
				cb.CheckOnly = true;
				cb.CheckedChanged += new EventHandler(cb_CheckedChanged);
			}
    }

		private void cb_CheckedChanged(object sender, EventArgs e) {
			CheckBox b = sender as CheckBox;
			// Only a change to checked clears the group; the unchecks it causes raise
			// CheckedChanged again but fail this test.
			if (b.Checked) {
				// The search starts at the enclosing portlet's control, so same-named groups in
				// other portlets are untouched.
				Control c = getParentElement<BWPortlet>()._ctrl;
				uncheckGroup(_group, c);
			}
		}

		private void uncheckGroup(string grp, Control c) {
			// A check box is treated as a leaf and its children are not searched; any other
			// control is walked recursively.
			if (c is CheckBox) {
				BWCheckbox bw = c.Tag as BWCheckbox;
				// Group names match with case-sensitive equality, and the box just checked is
				// skipped.
				if (bw != this && grp.Equals(bw._group)) {
					if (bw.TCheckState != System.Windows.Forms.CheckState.Unchecked)
						bw.TCheckState = System.Windows.Forms.CheckState.Unchecked;
				}
			}
			else {
				foreach (Control child in c.Controls)
					uncheckGroup(grp, child);
			}
		}

		protected override bool preloadContent() {
			return true;
		}

		// set the 'checked' state of the control
    public void cmd_setCheckState (XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode n = XMLUtils.findNode(cmdParams, BWCheckboxC.CBA_CHECK_STATE);
			// A missing notify parameter means false, so server-driven changes stay silent unless
			// asked.
			bool notify = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "notify"), false);
			if (n != null) {
				// An unparsable value falls back to the stored _checkstate; only the control is
				// changed here, not the field.
				setCheckState(BWSysUtils.parseEnum<System.Windows.Forms.CheckState>(n.InnerText.Trim (), _checkstate), notify);
				// Reported whenever the checkstate parameter is present, even if the control
				// already had that state.
				notifyChanged("pstate");
			}
    }

		public void cmd_setThreeState (XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode n = XMLUtils.findNode(cmdParams, BWCheckboxC.CBA_THREE_STATE);
			if (n != null) {
        ThreeState = Boolean.Parse (n.InnerText.Trim ());
      }
    }

		public void cmd_setTextAlign(XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode n = XMLUtils.findNode(cmdParams, "textalign");
			if (n != null)
				ITextAlign = n.InnerText.Trim ();
		}

		void setCheckState(CheckState s, bool notify) {
			CheckBox cb = getCtrl();
			if (cb != null) {
				// Example: Indeterminate sent to a two-state box becomes Unchecked, and if the box
				// is already unchecked the next test returns.
				if (s == CheckState.Indeterminate && !cb.ThreeState)
					s = CheckState.Unchecked;
				if (cb.CheckState == s)
					return;
				MethodInvoker ev = delegate() { cb.CheckState = s; };
				// With notify false the first argument is true, the way BWListCtrl applies changes
				// without sending events, for all events ("*").
				BWSysEvtFilter.filter(!notify, this, ev, new string[] { "*" });
			}
		}

		#region events
	
		/// <summary>
		/// An event name that does not parse becomes none and is left to the base class.
		/// </summary>
		internal enum EventsSpec {
			none,
			validate,
			statechange,
			statechanged,
			pstatechanged
		};
		
		public override void initEvents ()
		{
			base.initEvents ();
			supportedEvents.Add (new BWEvent (EventsSpec.statechange, "Click", EventSync.blocking));
			supportedEvents.Add (new BWEvent (EventsSpec.statechanged, "CheckStateChanged", EventSync.blocking));
			supportedEvents.Add (new BWEvent (EventsSpec.pstatechanged, null));
		}

		public override bool initEvent (BWEvent evt)
		{
			bool ret = base.initEvent (evt);
			switch (BWSysUtils.parseEnum (evt.Name, EventsSpec.none)) {
				case EventsSpec.statechange:
					// With AutoCheck off a click no longer toggles the box; BWCheckBoxCtrl.OnClick
					// falls through to base.OnClick, which raises the Click reported here, and the
					// state is left to whoever handles the event.
					getCtrl ().AutoCheck = false;
					return evt.addHandler (this, evt._sysName, new EventHandler((o,e) => { processEvent(evt, null); }));
				case EventsSpec.statechanged:
					return evt.addHandler (this, evt._sysName, new EventHandler((o,e) => { processEvent(evt, null); }));
			}
			return ret;
		}

		public override ArrayList getEventParams (BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
		{
			resolveEventParam (args, "@checked", getCtrl ().Checked);
			resolveEventParam (args, "@checkstate", TCheckState.ToString ());

			return base.getEventParams (ctrl, evt, arg, args);
		}
		#endregion

		
	}

	// -------------------------------------------------------------------------------
	// BWCheckBoxCtrl - implemented to provide checkbox group support and transparent 
	//		setting of the BackColor impacts its parent.
	// -------------------------------------------------------------------------------
	class BWCheckBoxCtrl : CheckBox {

		internal bool CheckOnly = false;

		public BWCheckBoxCtrl ()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.Opaque, true);
			BackColor = Color.Transparent;
			// set default font
			Font = DEF_FONT;
		}

		public override Color BackColor {
			get { return base.BackColor; }
			set { base.BackColor = BWSysUtils.hasTransparentState (this, false) ? Color.Transparent : value; }
		}

		protected override void WndProc(ref Message m) {
			if (BWCtrl.preProcessMsg(this, ref m))
				return;
			base.WndProc(ref m);
		}

		protected override void OnClick (EventArgs e)
		{
			if (Enabled) {
				// A grouped box only moves from Unchecked to Checked; Checked and Indeterminate
				// stay.
				if (CheckOnly && AutoCheck){
					CheckState state = CheckState;
					switch (state) {
						case CheckState.Indeterminate:
							break;
						case CheckState.Checked:
							// this should prevent unchecking self
							break;
							
						case CheckState.Unchecked:
							CheckState = CheckState.Checked;
							break;
					}
					// Returning skips base.OnClick, so no Click event is raised for a click that
					// checked automatically.
					return;
				}
				if (AutoCheck) {
					// Clicks cycle Unchecked, Checked, Unchecked, and Indeterminate goes to
					// Checked; only code can set Indeterminate.
					switch (CheckState) {
						case CheckState.Indeterminate:
							CheckState = CheckState.Checked;
							break;
						case CheckState.Checked:
							CheckState = CheckState.Unchecked;
							break;
						case CheckState.Unchecked:
							CheckState = CheckState.Checked;
							break;
					}
					return;
				}
			}
			// Reached when the box is disabled or AutoCheck is off.
			base.OnClick (e);
		}

		/// <summary>
		/// rel 2.17.01 - elements centered within bound of the ctrl when text = null - draw alignment rectangle
		/// </summary>
		protected override void OnPaint(PaintEventArgs pevent) {
			base.OnPaint(pevent);
			if (Focused && string.IsNullOrEmpty (Text))
				ControlPaint.DrawFocusRectangle(pevent.Graphics, ClientRectangle);
		}
		
		private static Font DEF_FONT = BWFontFactory.get(Control.DefaultFont);
	}

}
