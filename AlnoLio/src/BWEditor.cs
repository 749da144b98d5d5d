/*
 * BWEditor describes a text-edit widget whose XML attributes (wrap, tab, maxlen, selection,
 * scroll) are held in fields and copied onto the live TextBoxBase in initElement. Wrap, Tab and
 * MaxLen also update the control at once when one exists. getCtrlType picks BWEditCtrl, a
 * multiline TextBox that hands each window message to BWCtrl.preProcessMsg before its own
 * handling, and BWRtfEditCtrl does the same for a RichTextBox. The cmd_ methods, setRawContent and
 * checkModified all work on the live control, so they need initElement to have run first.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

namespace AlnoLio {
  /// <summary>
  /// BWEditor widget (text edit control).
  /// </summary>
  public class BWEditor: BWValCtrl, Validating {

    // --------------------------------------------------------------------------
    // BWValCtrl
    // --------------------------------------------------------------------------

    // default border style
    [XmlIgnore()]
    [Browsable(false)]
    protected override BorderStyle DefaultBorderStyle { 
      // Editors draw with no border unless one is set explicitly.
      get { return BorderStyle.None; } 
    }

    /// <summary>
    /// Wrap long lines.
    /// </summary>
    [Description("wrap mode")]
    [Category("Misc")]
    [XmlAttribute("wrap", DataType="boolean")] 
    [DefaultValue(false)]
    public bool Wrap {
      get {
        return _wrap;
      } set {
        _wrap = value;
        // Before initElement _ctrl is null, so the value is only stored here and applied later by
        // initElement.
        if(_ctrl != null) getCtrl().WordWrap = _wrap;
      }
    } private bool _wrap = false;

    /// <summary>
    /// Accept tab mode.
    /// </summary>
    [Description("accept tabbing mode")]
    [Category("Misc")]
    [XmlAttribute("tab", DataType="boolean")] 
    [DefaultValue(false)]
    public bool Tab {
      get {
        return _tab;
      } set {
        _tab = value;
        if(_ctrl != null) getCtrl().AcceptsTab = _tab;
      }
    } private bool _tab = false;

    /// <summary>
    /// Maximum number of characters   
    /// </summary>
    [Description("Maximum number of characters")]
    [Category("Misc")]
    [XmlAttribute(AttributeName="maxlen", DataType = "int")]
    [DefaultValue(Int16.MaxValue)]
    public int MaxLen {
      get {
        return _maxLen;
      } set { 
        _maxLen = value;
        if(_ctrl != null) getCtrl().MaxLength = _maxLen;
      }
    } private int _maxLen = Int16.MaxValue;

    /// <summary>
    /// Selection start.
    /// </summary>
    [Description("Selection start")]
    [Category("Misc")]
    [XmlAttribute("istart", DataType="int")] 
    [DefaultValue(-1)]
    public int SelStart {
      get {
        return _istart;
      } set {
        // Only stored; the selection reaches the control in initElement, and only when both ends
        // are set.
        _istart = value;
      }
    } private int _istart = -1;

    /// <summary>
    /// Selection end.
    /// </summary>
    [Description("Selection end")]
    [Category("Misc")]
    [XmlAttribute("iend", DataType="int")] 
    [DefaultValue(-1)]
    public int SelEnd {
      get {
        return _iend;
      } set {
        _iend = value;
      }
    } private int _iend = -1;

    /// <summary>
    /// scroll mode
    /// </summary>
    [XmlAttribute("scroll")] 
    public string Scroll {
      get {
        // ScrollBars.None becomes null, so XmlSerializer leaves the scroll attribute out.
        return (_scroll != ScrollBars.None) ? _scroll.ToString() : null;
      } set {
        // The parse ignores case, so "vertical" yields ScrollBars.Vertical; an unknown name or a
        // null value throws.
        _scroll = (ScrollBars) Enum.Parse( typeof(ScrollBars), value, true);
      }
    } private ScrollBars _scroll = ScrollBars.None;

    // --------------------------------------------------------------------------
    // BWEditor specific
    // --------------------------------------------------------------------------

    public BWEditor(): base() {}
        
    // --------------------------------------------------------------------------
    // getCtrl
    // --------------------------------------------------------------------------

    private TextBoxBase getCtrl() {
      return _ctrl as TextBoxBase;
    }

    // --------------------------------------------------------------------------
    // getCtrlType
    // --------------------------------------------------------------------------
    public override Type getCtrlType(ClientMode mode) {
      // The client mode is ignored, so every BWEditor gets a plain TextBox-based control.
      return typeof(BWEditCtrl);
    }

    // --------------------------------------------------------------------------
    // initElement
    // --------------------------------------------------------------------------

    public override void initElement(Control c) {
      base.initElement(c);
      TextBoxBase ctrl = (TextBoxBase) c;
      ctrl.WordWrap = _wrap;
      ctrl.AcceptsTab = _tab;
      ctrl.MaxLength = _maxLen;
      RoLocked = false;
      // ScrollBars is a TextBox property, so the stored scroll mode reaches only TextBox controls.
      if(ctrl is TextBox) {
        TextBox tb = (TextBox)ctrl;
        tb.ScrollBars = _scroll;
      }
      // The selection length is end minus start, so istart=2 and iend=5 select three characters
      // starting at index 2.
      if(_istart > -1 && _iend > -1) {
        ctrl.Select(_istart, _iend - _istart);
      }
    }

    // --------------------------------------------------------------------------
    // onStateStyleChange
    // --------------------------------------------------------------------------

    public override void onStateStyleChange(BWStateStyles.State sNew, BWStateStyles.State sOld) { 
      // Only the readOnly state makes the control read-only; any other state clears a flag that is
      // still set, and then the base handles the style.
      if(sNew == BWStateStyles.State.readOnly) getCtrl().ReadOnly = true;
      else if(getCtrl().ReadOnly) getCtrl().ReadOnly = false;
      base.onStateStyleChange(sNew,sOld); 
    }

    // ------------------------------------------------------------
    // commands
    // ------------------------------------------------------------

    public void cmd_selectAll(XmlNode n, XmlNodeList cmdArgs) {
      getCtrl().SelectAll();
    }

    public void cmd_selectFromTo(XmlNode n, XmlNodeList cmdArgs) {
      XmlNode[] arr = XMLUtils.findNodes(cmdArgs, new string[] { "from", "to" } );
      // A missing "from" means 0 and a missing "to" means Value.Length, so from=3 alone on "hello"
      // selects the last two characters; non-numeric text makes int.Parse throw.
      int iFrom = (arr[0] != null) ? int.Parse(arr[0].InnerText.Trim()) : 0;
      int iTo = (arr[1] != null) ? int.Parse(arr[1].InnerText.Trim()) : Value.Length;
      getCtrl().Select(iFrom,iTo - iFrom);
    }

    public void cmd_cut(XmlNode n, XmlNodeList cmdArgs) {
      getCtrl().Cut();
    }

    public void cmd_copy(XmlNode n, XmlNodeList cmdArgs) {
      getCtrl().Copy();
    }

    public void cmd_paste(XmlNode n, XmlNodeList cmdArgs) {
      getCtrl().Paste();
    }


    // --------------------------------------------------------------------------
    // setRawContent
    // --------------------------------------------------------------------------

    public override void setRawContent(XmlNode nCont) {
      // Without a live control the content is dropped, not kept for later.
      if(_ctrl != null) {
        String sRaw = nCont.InnerText;
        // The order matters: literal backslash-n sequences become newlines, CRLF pairs then
        // collapse to "\n", and every "\n" then expands to Environment.NewLine, so "a\nb" plus a
        // CRLF ends with uniform line breaks and no doubled CR.
        sRaw = sRaw.Replace(@"\n","\n");
        sRaw = sRaw.Replace(Environment.NewLine,"\n");
        sRaw = sRaw.Replace("\n",Environment.NewLine);
        // rtf content
        if(sRaw.StartsWith(@"{\rtf") && _ctrl is RichTextBox) ((RichTextBox) _ctrl).Rtf = sRaw;
        // plain text content
        else _ctrl.Text = sRaw;
      }
    }

    // --------------------------------------------------------------------------
    // checkModified
    // --------------------------------------------------------------------------

    public bool checkModified() { 
      // Reading the flag also clears it, so each call reports only edits made since the previous
      // call.
      if(getCtrl().Modified) {
        getCtrl().Modified = false;
        return true;
      } else return false;
    }
    
  }

  // ----------------------------------------------------------------------------
  // BWEditCtrl
  // ----------------------------------------------------------------------------

  [DesignerAttribute("AlnoLio.Design.BWCtrlDesigner, AlnoLio.Design")]
  class BWEditCtrl: TextBox {

    /// <summary>
    /// One font instance from the factory is shared by every editor control.
    /// </summary>
    private static Font DEF_FONT = BWFontFactory.get(Control.DefaultFont);
    private static Size DEF_SIZE = new Size(200,200);
    
    public BWEditCtrl() {
      Font = DEF_FONT;
      // Multiline with AcceptsReturn lets Enter insert line breaks instead of triggering a form's
      // default button.
      Multiline = true;
      AcceptsReturn = true;
    }

    protected override Size DefaultSize {
      get {
        return DEF_SIZE;
      }
    }
    
    protected override void WndProc(ref Message m) {
      // A true result from preProcessMsg consumes the message, so the TextBox never sees it.
      if(!BWCtrl.preProcessMsg(this,ref m)) base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing) {
      // The control's event handler list is released before the base control is disposed.
      Events.Dispose();
      base.Dispose(disposing);
    }

  }

  // ----------------------------------------------------------------------------
  // BWRtfEditCtrl
  // ----------------------------------------------------------------------------
  [DesignerAttribute("AlnoLio.Design.BWCtrlDesigner, AlnoLio.Design")]
  class BWRtfEditCtrl: RichTextBox {

    private static Font DEF_FONT = BWFontFactory.get(Control.DefaultFont);
    private static Size DEF_SIZE = new Size(200,200);
    
    public BWRtfEditCtrl() {
      Font = DEF_FONT;
    }
    
    protected override Size DefaultSize {
      get {
        return DEF_SIZE;
      }
    }

    protected override void WndProc(ref Message m) {
      // Same message filtering as BWEditCtrl, applied to the rich-text control.
      if(!BWCtrl.preProcessMsg(this,ref m)) base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing) {
      Events.Dispose();
      base.Dispose(disposing);
    }

  }

  /// <summary>
  /// BWDummyElement carries only an id and adds no behaviour of its own.
  /// </summary>
  class BWDummyElement: BWElement {
    public BWDummyElement(string id) {
      Id = id;
    }
  }

}
