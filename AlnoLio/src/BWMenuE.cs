/*
 * Builds WinForms tool strip menus from XML. BWBarMenu takes its BWMenu from a nested menu element
 * or, failing that, by looking up _menuRef, then gives it the session and lets each item create
 * its ToolStripItem in the strip. BWMenu holds the deserialized items, whose types come from their
 * tags (mi, mci, msub, msep) through the choice identifier. Static helpers walk item collections
 * recursively to visit menu items or to enable and disable them by context.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;

namespace AlnoLio
{
    internal class BWMenuC {
      // DOM tags
      public const string BWE_BAR_MENU		= "barmenu";		// ToolStrip - top menu TSTRIP_BAR_MENU
			public const string BWE_CONTEXT_MENU= "contextmenu"; // ToolStrip - context menu
      public const string BWE_MENU			  = "menu"; 
      public const string BWE_MENU_ITEM		= "mi"; 
	    public const string BWE_MENU_CHECK_ITEM = "mci"; 
	    public const string BWE_MENU_SEPARATOR	= "msep"; 
      public const string BWE_MENU_SUBITEM	= "msub";
      public const string BWE_MENU_TOOLTIP	= "tooltip";
      // attributes
      public const string BWA_MENU_IMG_SRC  = "imgSrc";
      public const string BWA_MENU_IMG_RES  = "imgRes";
      public const string BWA_MENU_SEL      = "id";
      public const string BWA_MENU_LABEL    = "label";
      public const string BWA_MENU_ACCEL    = "accel"; 
      public const string BWA_MENU_ACTION   = "action";
      public const string BWA_MENU_ENABLED  = "enabled";
      public const string BWA_MENU_CHECKED  = "checked";
    }


	[System.ComponentModel.Designer("System.Windows.Forms.Design.ToolStripDesigner, System.Windows.Forms.Design")]
	public class BWBarMenu : BWToolStrip
	{
    /** child item(s) */
    [XmlElement("menu", Namespace=BWXmlNamespace.EXTENDED_HTML)]
    public BWMenu menu;
		[XmlAttribute("menuref")]
		public string _menuRef;

		public override Type getCtrlType(ClientMode mode) {
			switch (mode) {
				case ClientMode.DESIGN_MODE:
					// In design mode a plain UserControl stands in for the strip, so getCtrl
					// returns null there.
					return typeof(UserControl);
				default:
					return typeof(BWMenuStripCtrl);
			}
		}

    public override Control beginEdit(Control parent, Control ctrl, XmlNode content, string id, Point p) {
			UserControl uc = (UserControl)base.beginEdit(parent, ctrl, content, id, p);
			uc.BackColor = Color.White;
			uc.BorderStyle = BorderStyle.FixedSingle;
			return uc;
    }

		MenuStrip getCtrl() {
			return _ctrl as MenuStrip;
		}

		public override void preInitialize (CreateContext ctx, Control c)
		{
			base.preInitialize (ctx, c);
			// A nested menu element wins; _menuRef is looked up only when none was deserialized.
			if (menu == null)
				menu = lookupMenu (_menuRef);
			if (menu != null) {
        // The session must be set before createElements, which copies it to every item.
        menu._session = _session;
        menu.createElements(getCtrl());
      }
		}

    public override void setRawContent(XmlNode nCont) {
			XmlNode nMenu = XMLUtils.findNode(nCont.ChildNodes, BWMenuC.BWE_MENU);
			if (nMenu != null) {
        // create all items
        getCtrl().Items.Clear();
				menu = BWSysUtils.deserialize <BWMenu>(nMenu.OuterXml);
        if (menu != null) {
          menu._session = _session;
          menu.createElements(getCtrl());
        }
      }
		}

	}

  [XmlRootAttribute("menu", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
  [XmlTypeAttribute("menu", Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public class BWMenu : BWElement
  {
    /** Choice array for elem type */ 
    [XmlIgnore]
    public BWMenuElement.METypes[] MenuElemArray;
    /** item array */
    [XmlElement("mi", typeof(BWMenuItem), Namespace=BWXmlNamespace.EXTENDED_HTML)]
    [XmlElement("mci", typeof(BWCheckMenuItem), Namespace=BWXmlNamespace.EXTENDED_HTML)]
    [XmlElement("msub", typeof(BWMenuSubItem), Namespace=BWXmlNamespace.EXTENDED_HTML)]
    [XmlElement("msep", typeof(BWMenuSeparator), Namespace=BWXmlNamespace.EXTENDED_HTML)]
    [XmlChoiceIdentifier("MenuElemArray")]
    public BWMenuElement[] items;

		[XmlAttribute("action")]
		public string _action;

		public static void	traverseItems (ToolStripItemCollection col, MenuItemTraverser t) {
      foreach (ToolStripItem item in col) {
        ToolStripMenuItem mi = item as ToolStripMenuItem;
				if (mi != null) {
					// Depth-first preorder, a menu item before its drop-down items; separators and
					// other non-menu items are skipped.
					t (mi);
					if (mi.HasDropDownItems)
						traverseItems (mi.DropDownItems, t);
				}
			}
		}

		// enable or disable status of the the items
		public static void enableItems (ToolStripItemCollection ic, BWToolStripElement.Context context, bool enable) {
			foreach (ToolStripItem item in ic) {
				// An item outside the context is skipped together with its whole subtree.
				if (!BWToolStripElement.checkContext (item, context))
					continue;
				
				if (!enable) {
					if (item.Tag is BWMenuItem) {
						bool lastEnabled = (item.Tag as BWMenuItem).Enabled;
						// Disabling only turns off items whose BWMenuItem is itself disabled, and
						// the rest keep their state; enabling turns on every item in the context.
						if (!lastEnabled)
							item.Enabled = false;
					}
				}
				else {
					item.Enabled = true;
				}

				if (item is ToolStripDropDownItem)
					enableItems (((ToolStripDropDownItem)item).DropDownItems, context, enable);
			}
		}

    public void	setContent (XmlNode n, ToolStripItemCollection col) {
			col.Clear();
      foreach (XmlNode ii in n.ChildNodes) {
				// The child's tag selects the item type the same way the choice identifier maps
				// items.
				BWMenuElement bme = BWSysUtils.getChoiceElemInst<BWMenuElement, BWMenu>("items", ii);
				bme.Session = _session;
        // Items are added in document order after the collection was cleared.
        bme.createItem(col, this);
      }
		}

    public void createElements(ToolStrip strip) {
      // A menu without items creates nothing.
      if (items != null) {
        foreach (var it in items) {
          it.Session = _session;
          it.createItem (strip.Items, this);
        }
      }
    }
  }
}
