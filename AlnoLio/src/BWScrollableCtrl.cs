/*
 * Adds horizontal and vertical scroll positions to a bordered control. Once the window handle
 * exists, each property reads and writes the live Win32 scroll bar; before that, it uses a stored
 * field. Positions can be set from a command's scrollposx and scrollposy parameters and are
 * offered to events as @scrollposx and @scrollposy.
 */
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{

	public abstract class BWScrollableCtrl : BWBorderCtrl
	{
    protected int _scrollPosX = 0;
    [Description("ScrollPos-X")]
    [Category("Misc")]
    [XmlAttribute("scrollposx", DataType="int")]  
    [DefaultValue(0)]  
    public  int ScrollPosX
    {
      // The setter always stores the value in the field as well, so a value set before the handle
      // exists is kept there.
      get { return ((_ctrl != null) && _ctrl.IsHandleCreated) ? Win32.GetScrollPos(_ctrl.Handle, Win32.SB_HORZ) : _scrollPosX; }
      set { _scrollPosX = value; if ((_ctrl != null) && _ctrl.IsHandleCreated) Win32.SetScrollPos(_ctrl.Handle, Win32.SB_HORZ, value, true);}
    }

    protected int _scrollPosY = 0;
    [Description("ScrollPos-Y")]
    [Category("Misc")]
    [XmlAttribute("scrollposy", DataType="int")]  
    [DefaultValue(0)]
    public  int ScrollPosY
    {
      get { return ((_ctrl != null) && _ctrl.IsHandleCreated) ? Win32.GetScrollPos(_ctrl.Handle, Win32.SB_VERT) : _scrollPosY; }
      set { _scrollPosY = value; if ((_ctrl != null) && _ctrl.IsHandleCreated) Win32.SetScrollPos(_ctrl.Handle, Win32.SB_VERT, value, true);}
    }

    public void cmd_applyExtState(XmlNode cmd, XmlNodeList cmdParams)
    {
      XmlNode nx = XMLUtils.findNode(cmdParams, "scrollposx");
      XmlNode ny = XMLUtils.findNode(cmdParams, "scrollposy");

      if (nx != null)
      {
        string sx = nx.InnerText.Trim();
        // A missing or blank parameter leaves the position unchanged; non-numeric text makes
        // int.Parse throw.
        if (!string.IsNullOrEmpty(sx))
          ScrollPosX = int.Parse(sx);
      }
      if (ny != null)
      {
        string sy = ny.InnerText.Trim();
        if (!string.IsNullOrEmpty(sy))
          ScrollPosY = int.Parse(sy);
      }
    }


    public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
    {
      // Resolved from the current positions before the base class handles the rest of the
      // parameters.
      resolveEventParam(args, "@scrollposx", ScrollPosX);
      resolveEventParam(args, "@scrollposy", ScrollPosY);
      return base.getEventParams(ctrl, evt, arg, args);
    }

    protected BWScrollableCtrl(){}
  }
}
