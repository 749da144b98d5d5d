/*
 * A callback that gets a method, an XML node, a target object and a control.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace AlnoLio
{
	public delegate void CmdInvoker(MethodInfo mi, XmlNode n, object target, Control ctrl);
}
