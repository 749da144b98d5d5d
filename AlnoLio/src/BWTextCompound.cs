/*
 * Base for button-like value controls that carry a text alignment and a check alignment. Each
 * alignment lives in a field and is exposed twice: as a string XML attribute that is omitted while
 * it holds the default, and as a typed property for the property grid. preInitialize later pushes
 * both values onto the created control by property name.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using AlnoLio;


namespace AlnoLio {
internal class BWCheckC {
  public const string CBA_TEXT_ALIGN = "textalign";
  public const string CBP_CHECK_ALIGN = "CheckAlign";
  public const string CBA_CHECK_ALIGN = "checkalign";
}

public abstract class BWTextCompound: BWValCtrl {
  /// <summary>
  /// The numbers equal the matching System.Drawing.ContentAlignment values (MiddleLeft 16,
  /// MiddleRight 64, TopLeft 1, TopRight 4), but preInitialize still maps each case explicitly.
  /// </summary>
  public enum CheckAlignment {
    left = 16, right = 64, topleft = 1, topright = 4
  };

  protected ContentAlignment _textAlign = ContentAlignment.MiddleLeft;
  protected CheckAlignment _checkAlign = CheckAlignment.left;

  ///////////////////////////////////////////////////////////////
  // structure
  ///////////////////////////////////////////////////////////////
  [Browsable(false)]
  [XmlAttribute(BWCheckC.CBA_TEXT_ALIGN)]
  public string ITextAlign {
    // Returning null for MiddleLeft makes XmlSerializer skip the attribute, so only non-default
    // alignments are written.
    get { return (_textAlign != ContentAlignment.MiddleLeft ? _textAlign.ToString() : null); }
    // Parsed by BWSysUtils.parseEnum, which is given the current alignment as its second argument.
    set { _textAlign = BWSysUtils.parseEnum(value, _textAlign );}
  }

  [XmlIgnore]
  [Description("text alignment")]
  [DisplayName( "TextAlign" )]
  public ContentAlignment TTextAlign { 
    get { return _textAlign;  }
    set { _textAlign = value; }
  }

  [Browsable(false)]
  [XmlAttribute( BWCheckC.CBA_CHECK_ALIGN )]
  public string ICheckAlign {
    get { return (_checkAlign != CheckAlignment.left ? _checkAlign.ToString() : null); }
    set { _checkAlign = BWSysUtils.parseEnum( value, _checkAlign );}
  }

  [XmlIgnore]
  [Description("check alignment")]
  [DisplayName( BWCheckC.CBP_CHECK_ALIGN )]
  public CheckAlignment TCheckAlign { 
    get { return _checkAlign;  }
    set { _checkAlign = value; }
  }

  override public void preInitialize( CreateContext ctx, Control cc ) {
    base.preInitialize( ctx, cc );
    // Any value outside the four cases keeps MiddleLeft; for example topright becomes
    // ContentAlignment.TopRight.
    ContentAlignment caCheckAlign = ContentAlignment.MiddleLeft;
    switch( _checkAlign ) {
      case CheckAlignment.left: 
        break;
      case CheckAlignment.right: 
        caCheckAlign = ContentAlignment.MiddleRight; 
        break;
      case CheckAlignment.topleft: 
        caCheckAlign = ContentAlignment.TopLeft; 
        break;
      case CheckAlignment.topright: 
        caCheckAlign = ContentAlignment.TopRight; 
        break;
    }
    // Both are assigned through BWSysUtils.setProperty by property name, after base.preInitialize
    // has run, on the control passed as cc.
    BWSysUtils.setProperty( BWCheckC.CBP_CHECK_ALIGN, caCheckAlign, cc );
    BWSysUtils.setProperty( "TextAlign", _textAlign, cc );
  }

  protected virtual CheckAlignment getDefaultCheckAlignment() {
    return CheckAlignment.left;
  }
  protected virtual ContentAlignment getDefaultContentAlignment() {
    return ContentAlignment.MiddleLeft;
  }

  ///////////////////////////////////////////////////////////////
  // accessors
  ///////////////////////////////////////////////////////////////
  private ButtonBase getCtrl() { return _ctrl as ButtonBase; }
  
}


} //EOF
