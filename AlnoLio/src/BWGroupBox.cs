/*
 * Wraps a WinForms GroupBox as a compound element whose XML "title" attribute becomes the box
 * caption. The title is kept in a field, so it can be set before any control exists.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;

namespace AlnoLio
{
  public class BWGroupBox : BWCompound
  {
    [XmlAttribute("title")]
    public string Title
    {
      get { return _title; }
      set
      {
        _title = value;
        // Before a control is attached, the value only waits in _title.
        if (_ctrl != null) getCtrl().Text = value;
      }
    }
    string _title;

    private BWGroupBoxCtrl getCtrl()
    {
      return _ctrl as BWGroupBoxCtrl;
    }

    public override Type getCtrlType(ClientMode mode)
    {
      return typeof(BWGroupBoxCtrl);
    }
    public override void initElement(Control c)
    {
      base.initElement(c);
      // Assigning the stored title again after base initialization copies a title read earlier
      // onto the control's Text.
      Title = _title;
    }
  }

  [Designer("AlnoLio.Design.BWCompoundDesigner, AlnoLio.Design")]
  public class BWGroupBoxCtrl : GroupBox
  {
  }
}
