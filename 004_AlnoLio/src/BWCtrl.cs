using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	public abstract class BWCtrl : BWElement
	{
		[XmlIgnore] public BWLayout _layout;
		[XmlIgnore] public XmlElement[] _extElem;
		[XmlIgnore] public BWEventCollection _events;
		[XmlIgnore] public BWKeyCollection _keys;
		[XmlIgnore] public List<BWEvent> supportedEvents = new List<BWEvent>();
		[XmlIgnore] public BWStyle _initStyle;
		[XmlIgnore] public InitState _initState;
		[XmlIgnore] public bool _inEvtFilter;

		[XmlIgnore] public string State { get; set; }
		[XmlIgnore] public BWStateStyles.State IState { get; set; }
		[XmlIgnore] public string HelpId { get; set; }
		[XmlIgnore] public bool ScrollToFocus { get; set; }
		[XmlIgnore] public BWDialog Dialog { get { throw new NotImplementedException(); } }

		public int getPID() { throw new NotImplementedException(); }
		public BWPrcInfo getProcessInfo() { throw new NotImplementedException(); }
		public BWEvent getEventByName(string name) { throw new NotImplementedException(); }
		public object processEvent(BWEvent evt, object arg) { throw new NotImplementedException(); }
		public BWEvent getEventBySystemName(string sysName) { throw new NotImplementedException(); }
		public void resolveEventParam(ArrayList args, string name, object val) { throw new NotImplementedException(); }
		public void resolveCondEventParam(ArrayList args, string name, Func<string> f) { throw new NotImplementedException(); }
		public void notifyChanged(string prop) { throw new NotImplementedException(); }
		public void reflowLayout() { throw new NotImplementedException(); }
		public void restoreInitStyle() { throw new NotImplementedException(); }
		public static bool preProcessMsg(Control c, ref Message m) { throw new NotImplementedException(); }
		public static bool preProcessMsg(IntPtr h, Control c, ref Message m) { throw new NotImplementedException(); }
		public static void disposeCtrl(Control c) { throw new NotImplementedException(); }

		public virtual Type getCtrlType(ClientMode mode) { throw new NotImplementedException(); }
		public virtual void preInitialize(CreateContext ctx, Control c) { throw new NotImplementedException(); }
		public virtual void initElement(Control c) { throw new NotImplementedException(); }
		public virtual void initEvents() { throw new NotImplementedException(); }
		public virtual bool initEvent(BWEvent evt) { throw new NotImplementedException(); }
		public virtual ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args) { throw new NotImplementedException(); }
		public virtual void setRawContent(XmlNode nCont) { throw new NotImplementedException(); }
		public virtual void cmd_setContent(XmlNode cmd, XmlNodeList cmdParams) { throw new NotImplementedException(); }
		protected virtual bool preloadContent() { throw new NotImplementedException(); }
		public virtual Control beginEdit(Control parent, Control ctrl, XmlNode content, string id, Point p) { throw new NotImplementedException(); }
		public virtual void _beginEdit(BWDesignIfc di, Control parent) { throw new NotImplementedException(); }
		public virtual void _endEdit(BWDesignIfc di) { throw new NotImplementedException(); }
		public virtual bool filterVisualStateStyle(BWStateStyles.State state, ref BWStyle s) { throw new NotImplementedException(); }
		public virtual void onStyleChange(BWStyle style) { throw new NotImplementedException(); }
		public virtual void onStateStyleChange(BWStateStyles.State sNew, BWStateStyles.State sOld) { throw new NotImplementedException(); }
		public virtual bool supportsVisualState(BWStateStyles.State s) { throw new NotImplementedException(); }
		protected virtual bool passComBusy(BWEvent evt) { throw new NotImplementedException(); }
		public virtual bool isMsgBusyGranted(Message m) { throw new NotImplementedException(); }
		protected virtual void addInternalHandlers() { throw new NotImplementedException(); }
		protected virtual void removeInternalHandlers() { throw new NotImplementedException(); }
		public virtual Control createControl(CreateContext ctx) { throw new NotImplementedException(); }
		public virtual void travertElements(Action<BWElement> a) { throw new NotImplementedException(); }
		public virtual BWExtBorder lookupBorder(string refID) { throw new NotImplementedException(); }
		public virtual BWMenu lookupMenu(string refID) { throw new NotImplementedException(); }
		public virtual BWStyle lookupStyle(string refID) { throw new NotImplementedException(); }
		public virtual T lookupTemplate<T>(string refID) { throw new NotImplementedException(); }
		public virtual void layout() { throw new NotImplementedException(); }
		public virtual bool setBusyLock(bool b) { throw new NotImplementedException(); }
		public virtual object getProperty(string name) { throw new NotImplementedException(); }
		public virtual BWElement setProperty(string name, object val) { throw new NotImplementedException(); }
		public virtual bool initStyle(bool doApply) { throw new NotImplementedException(); }
		public virtual Size getPreferredSize(Size s) { throw new NotImplementedException(); }
		public virtual bool isTabbable() { throw new NotImplementedException(); }
	}
}
