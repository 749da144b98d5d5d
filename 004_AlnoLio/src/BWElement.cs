using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	public abstract class BWElement
	{
		[XmlIgnore] public Control _ctrl;
		[XmlIgnore] public BWSession _session;
		[XmlIgnore] public string _id;
		[XmlIgnore] public BWStyle _style;
		[XmlIgnore] public string _styleref;
		[XmlIgnore] public bool _enabled = true;

		[XmlIgnore] public BWSession Session { get { return _session; } set { _session = value; } }
		[XmlIgnore] public string Id { get { return _id; } set { _id = value; } }
		[XmlIgnore] public BWElement WeakParent { get; set; }
		[XmlIgnore] public BWStyle Style { get { return _style; } set { _style = value; } }
		[XmlIgnore] public BWLayout Layout { get; set; }

		public T getParentElement<T>() where T : BWElement { throw new NotImplementedException(); }
		public virtual void dispose(bool full) { throw new NotImplementedException(); }
		public virtual bool adjustSize(ref Rectangle r) { throw new NotImplementedException(); }
		public virtual int getHPrc() { throw new NotImplementedException(); }
		protected virtual object[] getPropChain() { throw new NotImplementedException(); }
		public Control createInContext(CreateContext ctx) { throw new NotImplementedException(); }
		public virtual void postInitialize(CreateContext ctx) { throw new NotImplementedException(); }
		public virtual BWElement getElementByPath(string[] path, int idx) { throw new NotImplementedException(); }
		public virtual bool _doLayout(Control c, Size s, bool b) { throw new NotImplementedException(); }
		public void adjustLayout(ref Rectangle r) { throw new NotImplementedException(); }
		public void setBounds(Rectangle r, int x0, int y0) { throw new NotImplementedException(); }
		public void refresh() { throw new NotImplementedException(); }
		public object processMethod(BWMethod m) { throw new NotImplementedException(); }
		public object processMethod(BWMethod m, bool blocking) { throw new NotImplementedException(); }
	}
}
