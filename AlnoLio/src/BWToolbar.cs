/*
 * Builds WinForms tool strips from XML: tags such as tbbutton or tbentry are deserialized into
 * BWToolbarElement subclasses, and each creates its own ToolStripItem. BWToolbar adds the items of
 * its elem array to its ToolStrip in postInitialize, and its cmd_ methods later add, remove,
 * enable, check or reconfigure items found by Name, which initElement copies from the element's
 * Id. Each item's Tag points back at its element, so a click handler can reach the element behind
 * an item named by passoc. An element must have run initElement before its item, events or
 * commands are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio {
///////////////////////////////////////////////////////////////
//CBWToolbar
///////////////////////////////////////////////////////////////
public class CBWToolbar{
  public const string TOOLBAR      = "toolbar";

  //--------------- Event Map
  public static string[]
    TBEVT_CLICK         = new string[] { "click"      , "Click"                 },
    TBEVT_FOCUS_LOST    = new string[] { "focuslost"  , "LostFocus"             },
    TBEVT_VALIDATE      = new string[] { BWEvent.VALIDATE  , "KeyDown"          },
    TBEVT_CHECK_CHANGE  = new string[] { "checkchanged", "CheckStateChanged"    },
    TBEVT_CHECK_CHECKED = new string[] { "checked" , "CheckStateChanged"        },
    TBEVT_CHECK_UNCHECKED = new string[] { "unchecked" , "CheckStateChanged"    },
    TBEVT_CHOICE_SELECT = new string[] { "selected", "SelectedIndexChanged"     },
    TBEVT_MENU_SELECT   = new string[] { "selected", "ItemClicked"              };
  
  public const string
    TB_BUTTON  = "tbbutton" ,
    TB_CHECKBUTTON = "tbcbutton",
    TB_LABEL   = "tblabel"  ,
    TB_CHOICE  = "tbchoice" ,
    TB_ENTRY   = "tbentry" ,
    TB_MENU    = "tbmenu",
    TB_MENUBUTTON = "tbmbutton",
    TB_SEPARATOR = "tbseparator";

  /// <summary>
  /// Holds exactly the seven tag names used as XmlElement names on the elem arrays;
  /// XmlChoiceIdentifier records, for each elem entry, the member whose name matches its tag.
  /// </summary>
  public enum Elems {tbbutton, tbcbutton, tblabel, tbchoice, tbentry, tbmbutton, tbseparator   };
};


///////////////////////////////////////////////////////////////
//TBContainer
///////////////////////////////////////////////////////////////
[System.Xml.Serialization.XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="tbcontainer")]
[System.Xml.Serialization.XmlRoot("tbcontainer", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
public class TBContainer {
  //--------------- Element: choice
  [XmlChoiceIdentifier ("elemArray")]
  [XmlElement(CBWToolbar.TB_BUTTON, typeof(BWToolbarButton), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_CHECKBUTTON, typeof(BWToolbarCheckButton), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_LABEL , typeof(BWToolbarLabel),  Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_CHOICE, typeof(BWToolbarChoice), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_ENTRY, typeof(BWToolbarEntry), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_MENUBUTTON, typeof(BWToolbarMenuButton), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_SEPARATOR, typeof(BWToolbarSeparator), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public BWToolbarElement[] elem;
  ///Always contains a valid value corresponding to the set data field in choice.
  [XmlIgnore]
  public CBWToolbar.Elems[] elemArray ;

  /// <summary>
  /// Initializes each deserialized element against the session and appends its new item in document
  /// order; a null elem adds nothing.
  /// </summary>
  public void applyTo( ToolStrip s, BWSession ps ) {
    if( elem != null ) {
      foreach( BWToolbarElement e in elem ) {
        s.Items.Add( e.initElement( ps ));
      }
    }
  }
};

///////////////////////////////////////////////////////////////
//Toolbar
///////////////////////////////////////////////////////////////
//Labels & choice are attr of tab 

[System.Xml.Serialization.XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="toolbar")]
[System.Xml.Serialization.XmlRoot("toolbar", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
public class BWToolbar: BWToolStrip {
  //--------------- Element: choice

  [XmlChoiceIdentifier ("elemArray")]
  [XmlElement(CBWToolbar.TB_BUTTON, typeof(BWToolbarButton), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_CHECKBUTTON, typeof(BWToolbarCheckButton), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_LABEL , typeof(BWToolbarLabel),  Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_CHOICE, typeof(BWToolbarChoice), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_ENTRY, typeof(BWToolbarEntry), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_MENUBUTTON, typeof(BWToolbarMenuButton), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  [XmlElement(CBWToolbar.TB_SEPARATOR, typeof(BWToolbarSeparator), Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public BWToolbarElement[] elem;
  ///Always contains a valid value corresponding to the set data field in choice.
  [XmlIgnore]
  public CBWToolbar.Elems[] elemArray ;

  ///////////////////////////////////////////////////////////////
  // object creation methods
  ///////////////////////////////////////////////////////////////
  //connecting the node to the actual class
  static public List<ToolStripItem> createItems( XmlNode root, BWSession s ) {
    // Child nodes that produce no toolbar element are skipped, so the list can be shorter than
    // root.ChildNodes.
    List<ToolStripItem> l = new List<ToolStripItem>();
    foreach( XmlNode n in root.ChildNodes ) {
      BWToolbarElement l_Element = createItem( n, s );
      if( l_Element != null ) {
        l.Add( l_Element.item );
      }
    }
    return l;
  }
  static public BWToolbarElement createItem( XmlNode n, BWSession s ) { 
    // Resolved through BWSysUtils.getChoiceElemInst with BWToolbar's elem field; a non-null result
    // is initialized here, so its item is ready to add.
    BWToolbarElement l_Element = BWSysUtils.getChoiceElemInst<BWToolbarElement, BWToolbar>("elem", n );
    if( l_Element != null ) {
      l_Element.initElement( s );
      return l_Element; 
    }
    return null;
  }

  ///////////////////////////////////////////////////////////////
  // constructor
  ///////////////////////////////////////////////////////////////
  public BWToolbar() { }

  override public void dispose( bool full ) {
    // Nothing, base.dispose included, runs unless the control exists; the ImageList is detached
    // and the strip emptied before each element disposes its own item.
    if( _ctrl != null ) {
      getCtrl().ImageList = null;
      getCtrl().Items.Clear();
      if( elem != null ) {
        foreach( BWToolbarElement e in elem ) {
          e.dispose();
        }
        elem = null;
      }
      base.dispose( full );
    }
  }
  override public BWElement getElementByPath( string[] path, int cursor ) {
    BWElement l_Element = base.getElementByPath( path, cursor );
    // Children are searched one path level deeper only when the base lookup already matched; the
    // first child match wins, otherwise the base result is returned.
    if( l_Element != null ) { //layout uses base's
      if( elem != null ) {            //try element
        foreach( BWToolbarElement e in elem ) {
          BWElement l_Element2 = e.getElementByPath( path, cursor + 1 );
          if( l_Element2 != null )
            return l_Element2;
        }
      }
    }
    return l_Element;
  }
  override public Type getCtrlType( ClientMode mode ) {
    switch( mode ) {
      case ClientMode.edit  : return typeof(UserControl);
      default: return typeof(BWToolStripCtrl);
    }
  }
  override public Control beginEdit( Control parent,
                                     Control ctrl, 
                                     XmlNode content,
                                     string id,
                                     Point   p
                        )   {
    // The cast relies on getCtrlType returning UserControl in edit mode.
    UserControl l_Ctrl = (UserControl) base.beginEdit( parent, ctrl, content, id, p);
    l_Ctrl.BackColor = Color.White;
    l_Ctrl.BorderStyle = BorderStyle.FixedSingle;
    return l_Ctrl; 
  }

  public ToolStrip getCtrl() { return (ToolStrip) _ctrl; }

  override public void postInitialize( CreateContext ctx ){
    // base.postInitialize runs first so _ctrl holds the ToolStrip; the session's image list is
    // attached before any item is added.
    base.postInitialize( ctx );
    ToolStrip l_Ctrl = getCtrl();
    l_Ctrl.ImageList = Session.ImageMap.imgLst;
    if( elem != null ) {
      foreach( BWToolbarElement e in elem ) {
        l_Ctrl.Items.Add( e.initElement( _session ) );
        // Every element then shares the toolbar's ToolStrip as its _ctrl.
        e._ctrl        = l_Ctrl;
      }
    }
  }

  override public void initElement( Control c ) {
    base.initElement( c );
  }

  override public void setRawContent( XmlNode nCont ) {
    // Replaces all current items with items built from nCont's children; the elem array is left
    // unchanged.
    ToolStrip c = getCtrl();
    c.Items.Clear();
    c.Items.AddRange( createItems( nCont, _session ).ToArray() );
  }

  // --------------------- command methods -------------------
  // <cmd type="removeIds">
  //  <ids><id>${id}</id>...</ids>
  // </cmd>
  public void cmd_removeIds( XmlNode cmd, XmlNodeList args ){
    foreach( XmlNode id in XMLUtils.selectNodes( cmd, new string[] {"ids", "id"} ) ){
      // Ids are trimmed and looked up by item Name among the top-level items; an id with no match
      // is ignored.
      string l_Id = id.InnerText.Trim();
      ToolStripItem l_Item = getCtrl().Items[l_Id];
      if( l_Item != null ) getCtrl().Items.Remove( l_Item );
    }
  }
  // <cmd type="addElements">
  //  <elements>..</elements>...
  // </cmd>
  public void cmd_addElements( XmlNode cmd, XmlNodeList args ){
    ToolStrip c = getCtrl();
    foreach( XmlNode n in XMLUtils.selectNodes( cmd, new string[] {"elements", "*"} ) ){
      BWToolbarElement l_Elem = BWSysUtils.getChoiceElemInst<BWToolbarElement, BWToolbar>("elem", n );
      if( l_Elem != null ) {
        // Appended even when an item with the same Name is already present, unlike
        // cmd_setToolbarItems.
        c.Items.Add( l_Elem.initElement( _session ) );
      }
    }
  }
  /*  <cmd name="setToolbarItems">
        <add>
          <tbbutton id="reset" action="reset()">
            <image  src="${config:images/smallbaby.icon}" >reset...</image>
          </tbbutton>
          <tblabel id="m10">Hi Label X</tblabel>
          <tbchoice id="m11" width="100">
            <item val="a"><dummy/></item>
            <item val="b"><dummy/></item>
            <item val="c"><dummy/></item>
            <item val="d"><dummy/></item>
          </tbchoice>
        </add>
        <remove>
          <id>reset</id>
          <id>m10</id>
        </remove>
        <enable>
          <id>m11</id>
        </enable>
        <disable>
          <id>working</id>
        </disable>
        <check>
          <id>m11</id>
        </check>
      </cmd>
   */
  public void cmd_setToolbarItems( XmlNode cmd, XmlNodeList cmdArgs ) {
      string[] l_SA;
      ToolStrip l_Ctrl = this.getCtrl();
      // Additions run before removals, so in the sample above reset is first added (if absent) and
      // then removed again.
      foreach( XmlNode n in XMLUtils.selectNodes( cmd, new string[] {"add","*"} ) ){
        BWToolbarElement l_Elem = createItem( n, Session );
        if( l_Elem != null ) {
          // An item whose Name is already on the strip is not added, although createItem has
          // already initialized its element.
          if( !l_Ctrl.Items.ContainsKey( l_Elem.item.Name ) ) 
            l_Ctrl.Items.Add( l_Elem.item );
        }
      }
      // Each id list goes to BWToolStripElement.processKeys with the LockLevel and flag for its
      // section: remove, Enabled true or false, Checked true or false.
      if( XMLUtils.trySelectNodeVals(cmd, out l_SA, new string[] {"remove","id"}) ) {
        BWToolStripElement.processKeys( l_Ctrl, BWToolStripElement.LockLevel.remove, true, l_SA );
      }
      if( XMLUtils.trySelectNodeVals(cmd, out l_SA, new string[] {"enable","id"}) ) {
        BWToolStripElement.processKeys( l_Ctrl, BWToolStripElement.LockLevel.Enabled, true, l_SA );
      }
      if( XMLUtils.trySelectNodeVals(cmd, out l_SA, new string[] {"disable","id"}) ) {
        BWToolStripElement.processKeys( l_Ctrl, BWToolStripElement.LockLevel.Enabled, false, l_SA );
      }
      if( XMLUtils.trySelectNodeVals(cmd, out l_SA, new string[] {"check","id"}) ) {
        BWToolStripElement.processKeys( l_Ctrl, BWToolStripElement.LockLevel.Checked, true, l_SA );
      }
      if( XMLUtils.trySelectNodeVals(cmd, out l_SA, new string[] {"uncheck","id"}) ) {
        BWToolStripElement.processKeys( l_Ctrl, BWToolStripElement.LockLevel.Checked, false, l_SA );
      }
      // A property node needs name and value attributes and at least one id child; Find with true
      // also searches drop-down children, and each match gets the value through
      // BWSysUtils.setProperty.
      foreach( XmlNode n in XMLUtils.selectNodes( cmd, new string[] {"property"} ) ){
        string l_Name  = XMLUtils.getAttrVal( n, "name"    );
        string l_Value = XMLUtils.getAttrVal( n, "value"   );
        if( l_Name != null && l_Value != null && XMLUtils.trySelectNodeVals( n, out l_SA, new string[] {"id"}) ) {
          foreach ( string l_Key in l_SA ) {
            ToolStripItem[] l_ItemA = l_Ctrl.Items.Find( l_Key, true );
            foreach( ToolStripItem l_Item in l_ItemA ) {
              BWSysUtils.setProperty( l_Name, l_Value, l_Item);
            }
          }
        }
      }
    }
} //EOF BWToolbar

///////////////////////////////////////////////////////////////
//TBItemBase    base class for all toolbar items
///////////////////////////////////////////////////////////////
abstract public class BWToolbarElement: BWToolStripElement, 
                              BWEventHandlerIfc
{
  ///////////////////////////////////////////////////////////////
  // structure
  ///////////////////////////////////////////////////////////////
  [System.Xml.Serialization.XmlElement("events", Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public BWEventCollection events;
  [System.Xml.Serialization.XmlElement("tooltip", Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public BWToolTip tooltip;

  protected string _action;
  [System.Xml.Serialization.XmlAttribute("action")]
  public string Action{
    get { return _action; }
    set { _action = value; }
  }

  [System.Xml.Serialization.XmlAttribute("passoc")]
  public string _passoc;

  [System.Xml.Serialization.XmlAttribute("align")]
  public string Align {
    // ToolStripItemAlignment.Left is 0, so the default returns null and the attribute is not
    // written.
    get { return ( ( int ) _align != 0 ? _align.ToString() : null ); }
    set { 
      // The setter also updates a live item, which initElement relies on when it reassigns Align.
      _align = BWSysUtils.parseEnum( value, ToolStripItemAlignment.Left );
      if( item != null ) item.Alignment = _align;
    }
  }

  
  private System.EventHandler _clickHandler = null;
  protected ToolStripItemAlignment _align = ToolStripItemAlignment.Left;

  /// <summary>
  /// -1 keeps the item auto-sized and 0 or more fixes its width in initElement; BWToolbarEntry also
  /// treats -2 as sizing to its text.
  /// </summary>
  [System.Xml.Serialization.XmlAttribute("width", DataType="int")]
  [DefaultValue( -1 )]
  public int _width = -1;

  [System.Xml.Serialization.XmlIgnore]
  public ToolStripItem item;

  abstract public Type getCtrlType();
  abstract public ToolStripItem createItem();

  virtual public string getImgSrc() { return String.Empty; }
  virtual public string getAltText() { return String.Empty; }
  virtual public string getTooltip() { if( tooltip != null ) return tooltip.Body; else return String.Empty; }

  /// <summary>
  /// Unhooks the action click handler and clears Tag, which points back at this element, before
  /// disposing the item.
  /// </summary>
  override public void dispose() {
    if( events  != null ) { events .dispose(); events  = null; }
    if( item != null ) {
      if( _clickHandler != null ) {
        item.Click -= _clickHandler;
        _clickHandler = null;
      } 
      item.Tag = null;
      item.Dispose(); 
      item = null;
    }
    if( tooltip != null ) { tooltip.dispose(); tooltip = null; }
  }

  ///To be called to connect element with a Control
  virtual public ToolStripItem initElement( BWSession s ) {
    // The order matters: item must be set before event wiring, which uses it, and the Name taken
    // from Id is what Items lookups, ContainsKey and passoc resolve against.
    _session = s;
    ToolStripItem l_TSI = createItem();
    if( Id != null )
      l_TSI.Name = Id;
    item = l_TSI;
    if( initEventHandler() ) 
      BWEvent.initEvents( this );
    l_TSI.Tag     = this;
    l_TSI.Enabled = _enabled;
    // Assigning Align through its setter pushes _align onto the new item.
    this.Align      = _align.ToString();
    // Only widths of 0 or more are applied; -1 and -2 skip this and leave AutoSize as createItem
    // set it.
    if( _width > -1 ) { //-2 is auto size
      l_TSI.AutoSize = false;
      l_TSI.Width = _width;
    }
    return l_TSI;
  }

  /**
   * On toolbar, only "click" event and "=..." type action can
   * be processed.
   */
  virtual public BWMethod getActionHandler() { 
    // action takes precedence over events; otherwise the first event named click (any case) is
    // parsed, and with neither null is returned. Both paths pass {this, item} as context.
    if( _action != null ) 
      return BWMethod.parse( _action, new Object[] {this, item} );
    else {
      if( events != null ) {
        foreach( BWEvent evt in events.events ) {
          if( BWSysUtils.equalsIgnoreCase( "click", evt.Name ) )
            return BWMethod.parse( evt.Method, new Object[] {this, item} );
        }
      }
      return null;
    }
  }

  protected void handleMethod(BWMethod mm) {
    // Names starting with syscmd_ (any case) call the public method of exactly that name on the UI
    // controller with the parsed arguments, and nothing happens if there is none; any other method
    // goes through processMethod.
    if( mm.Name.StartsWith( "syscmd_", true, null ) ) {
      System.Reflection.MethodInfo mi = 
        Session.Controller.UIController.GetType().GetMethod( mm.Name );
      if( mi != null )
        mi.Invoke(Session.Controller.UIController, mm.ArgsArray );
    } else {
      processMethod( mm, true );
    }
  }

  /** Returns false if the action callback was set up here, 
   *    true if the events still have to be initialized.
   * Currently if action=..., handle it, otherwise return true.
   */
  public bool initEventHandler() {
    // When events exist they win and action is not wired here; returning true tells initElement to
    // run BWEvent.initEvents.
    if( events != null)
      return true;            //to be initialized via evt
    else if( _action != null){
      _clickHandler = new EventHandler( 
             delegate( Object o, EventArgs e ) {
         if( _action != null ) {
           // passoc names another item on the same strip, whose element and item become the
           // method's context; if no item has that name, this element is used.
           ToolStripItem t = _passoc != null ? item.Owner.Items[_passoc] : item;
           BWToolbarElement te = t != null ? t.Tag as BWToolbarElement : this;
           BWMethod mm = BWMethod.parse(_action, new Object[] {te, te.item});
           handleMethod( mm );
         }
      });
      item.Click += _clickHandler;
      return false;
    } else 
      return true;
  }

  override protected Object[] getPropChain() {
    return new Object[] {this, item};
  }

  /// <summary>
  /// Only click is handled, bound to the item's Click event, and its method is posted to the
  /// session's command queue rather than run in place; any other name returns false with nothing
  /// assigned.
  /// </summary>
  virtual public bool getEventHandler( BWEvent evt, ref Delegate d, ref string sysName ) {
    if( ( BWSysUtils.equalsIgnoreCase( evt.Name, CBWToolbar.TBEVT_CLICK[0])
    )) {
      sysName   =  CBWToolbar.TBEVT_CLICK[1];
      d = new EventHandler(
             delegate( Object o, EventArgs e ) { 
               BWMethod mm = evt.parse( new Object[] {this, item} );
               BWCmdQueue.post( Session, BWCmdEntry.createUserCmd( this, mm ), true );
             }
           );
      return true;
    } else return false;
  }

  public Object getEventTarget() { return item; }

  public BWEvent[] getEvents() { 
    if( events != null ) return events.events; else return null;
  }

  ///////////////////////////////////////////////////////////////
  // commands: All elements can receive:
  ///////////////////////////////////////////////////////////////
  public void cmd_setEnabled( XmlNode cmd, XmlNodeList args ) {
    XMLUtils.assignProperty( args, "enabled", item );
  }
  public void cmd_setText( XmlNode cmd, XmlNodeList args ) {
    XMLUtils.assignProperty( args, "text", item );
  }
  ///////////////////////////////////////////////////////////////
} //EOF TBItemBase


///////////////////////////////////////////////////////////////
//ValItemBase
///////////////////////////////////////////////////////////////
abstract public class BWToolbarValElement: BWToolbarElement {
  protected string _val;
  [System.Xml.Serialization.XmlElement("val", Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public string Val{
    // Once the item exists its text is the live value; the setter writes both, so a value set
    // before initElement reaches createItem through _val.
    get { if( item != null ) return item.Text; else return _val; }
    set { if( item != null ) item.Text = value; _val = value; }
  }
}

///////////////////////////////////////////////////////////////
//BWToolbarLabel     
///////////////////////////////////////////////////////////////
[XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="tblabel")]
[XmlRoot("tblabel", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
public class BWToolbarLabel: BWToolbarValElement {
  override public Type getCtrlType() {
    return typeof( ToolStripLabel );
  }
  override public ToolStripItem createItem() {
    ToolStripLabel l_Label = new ToolStripLabel();
    l_Label.Text = _val;
    l_Label.BackColor = Color.Transparent;
    return l_Label;
  }
}

///////////////////////////////////////////////////////////////
//BWToolbarEntry     
///////////////////////////////////////////////////////////////
[System.Xml.Serialization.XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="tbentry")]
[System.Xml.Serialization.XmlRoot("tbentry", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
public class BWToolbarEntry: BWToolbarValElement {

  //---
  bool _stretch=false;
  [XmlAttribute( "stretch", DataType = "boolean" )]
  public bool Stretch{
    get{ return _stretch; }
    set{ _stretch = value; }
  }

  override public Type getCtrlType() {
    // Both types derive from ToolStripTextBox, so the as cast in createItem succeeds for either.
    return _stretch? typeof(ToolStripSpringTextBox) : typeof(ToolStripTextBox);
  }

  override public ToolStripItem createItem() {
    ToolStripTextBox l_Entry = Activator.CreateInstance( getCtrlType() ) as ToolStripTextBox;
    // Width -2 on a non-stretching entry with text sizes the box to the measured text and turns
    // AutoSize off; initElement skips -2, so this size stays.
    if( !_stretch && _width == -2 && !String.IsNullOrEmpty( _val ) ) {
      l_Entry.AutoSize = false;
      l_Entry.Size = TextRenderer.MeasureText( _val, l_Entry.Font );
    }

    l_Entry.Text = _val;
    return l_Entry;
  }
  
  override public bool getEventHandler( BWEvent evt, ref Delegate d, ref string sysName ) {
    if( ( BWSysUtils.equalsIgnoreCase( evt.Name, CBWToolbar.TBEVT_FOCUS_LOST[0])
    )) {
      sysName   =  CBWToolbar.TBEVT_FOCUS_LOST[1];
      d = new EventHandler(
             delegate( Object o, EventArgs e ) { 
               ToolStripTextBox l_Entry = item as ToolStripTextBox;
               // Only edited text posts on focus loss; Modified is then reset, so leaving again
               // without edits posts nothing.
               if( l_Entry.Modified ) {
                 BWMethod mm = evt.parse( new Object[] {this, item} );
                 BWCmdQueue.post( Session, BWCmdEntry.createUserCmd( this, mm ) );
                 l_Entry.Modified = false;
               }
             }
           );
      return true;
    } else if(( BWSysUtils.equalsIgnoreCase( evt.Name, CBWToolbar.TBEVT_VALIDATE[0])
    )) {
      sysName   =  CBWToolbar.TBEVT_VALIDATE[1];
      d = new KeyEventHandler(
             delegate( Object o, KeyEventArgs e ) { 
               // KeyData includes modifiers, so only a plain Return posts; Shift+Return does not.
               if( e.KeyData == Keys.Return ) { // handle simple keys  
                 BWMethod mm = evt.parse( new Object[] {this, item} );
                 BWCmdQueue.post( Session, BWCmdEntry.createUserCmd( this, mm ) );
               } 
             }
           );
      return true;
    } else return base.getEventHandler( evt, ref d, ref sysName );
  }
}
} //EOF AlnoLio namespace
