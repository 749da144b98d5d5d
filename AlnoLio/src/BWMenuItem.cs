/*
 * Builds WinForms menu items from menu elements read by XmlSerializer: mi, mci, msub and msep map
 * to a plain item, a check item, a submenu and a separator. Properties first hold their attribute
 * values in fields. createItem then makes the ToolStripItem and re-assigns those properties, so
 * each setter pushes its value onto the new item; later assignments update the item directly.
 * Submenus recurse into their children with the same menu, so an item without its own action falls
 * back to the menu's action on click.
 */
namespace AlnoLio
{
   using System;
   using System.Xml.Serialization;
   using System.Collections.Generic;
   using System.Windows.Forms;
   using System.Reflection;

   public abstract class BWMenuElement : BWToolStripElement
   {
      /// <summary>
      /// Maps the element names used in a submenu's items choice to their member types, and is left
      /// out of the generated schema.
      /// </summary>
      [XmlType(IncludeInSchema = false)]
      public enum METypes
      {
         mi,
         mci,
         msub,
         msep
      }
      protected ToolStripItem item = null;
      protected string _label = null;

      public abstract ToolStripItem createItem(ToolStripItemCollection col, BWMenu m);

      public static new BWMenuElement create(System.Xml.XmlNode n)
      {
         return (BWMenuElement)BWSysUtils.getChoiceElemInst<BWMenuElement, BWMenu>("items", n);
      }

      [XmlAttribute("label")]
      public string Label
      {
         // Once an item exists its text is the live value; before that the stored label is
         // returned.
         get
         {
            return item != null ? item.Text : _label;
         }
         set
         {
            // Null is ignored and the old label kept. '~' becomes '&', the WinForms mnemonic
            // marker, so "~File" shows as File with F underlined.
            if (value != null)
            {
               _label = value.Replace('~', '&');
               if (item != null)
               {
                  item.Text = _label;
               }
            }
         }   
      }
      protected ToolStripItemAlignment _align = ToolStripItemAlignment.Left;

      [XmlAttribute("align")]
      public string Align
      {
         get
         { 
            // Left, the default, returns null so the attribute is left out when serialized.
            return _align != ToolStripItemAlignment.Left ? _align.ToString() : null; 
         }
         set
         {
            _align = BWSysUtils.parseEnum<ToolStripItemAlignment>(value);
            if (item != null)
               item.Alignment = _align;
         }
      }

 
      [XmlIgnore]
      public string Sel
      {
         get
         {
            return base.Id;
         }
      }

      /// <summary>
      /// Nulling the item makes the properties fall back to their stored fields.
      /// </summary>
      public override void dispose()
      {
         if (item != null)
         {
            item.Dispose();
            item = null;
         }
      }
   }

   [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML, TypeName = "mi")]
   [XmlRoot("mi", Namespace = BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
   public class BWMenuItem : BWMenuElement
   {
      [XmlElement("events", Namespace = BWXmlNamespace.EXTENDED_HTML)]
      public BWEventCollection events;
      protected static Dictionary<string, EventHandler> evtDict;
      protected string _accel;
      protected string _imgSrc;
      protected string _imgRes;

      /// <summary>
      /// Searches the whole strip, nested drop-downs included, for an item named key and returns
      /// its drop-down list, so new items go beneath it. A null or empty key, or no match, gives
      /// the top-level items. The first match must be a ToolStripMenuItem or the cast throws.
      /// </summary>
      public static ToolStripItemCollection findCollection(ToolStrip ts, string key)
      {
         if (!string.IsNullOrEmpty(key))
         {
            ToolStripItem[] arr = ts.Items.Find(key, true);
            if (arr != null && arr.Length > 0)
            {
               var tsmi = (ToolStripMenuItem)arr[0];
               return tsmi.DropDownItems;
            }
         }
         return ts.Items;
      }

      /// <summary>
      /// Uses the same deep name search; only the first match is returned.
      /// </summary>
      public static bool tryFindItem(ToolStrip ts, string key, out ToolStripItem ti)
      {
         if (!string.IsNullOrEmpty(key))
         {
            ToolStripItem[] arr = ts.Items.Find(key, true);
            if (arr != null && arr.Length > 0)
            {
               ti = arr[0];
               return true;
            }
         }
         ti = null;
         return false;
      }

      [XmlAttribute("accel")]
      public string Accel
      {
         get
         {  
            return _accel;
         }
         set
         {
            _accel = value;

            // Null leaves the existing shortcut keys untouched. The item is cast to
            // ToolStripMenuItem.
            if (_accel != null && item != null)
            {
               var tsmi = (ToolStripMenuItem)item;
               tsmi.ShortcutKeys = BWAccel.parseAccel(_accel);
               tsmi.ShowShortcutKeys = true;
            }
         }
      }

      [XmlAttribute("imgSrc")]
      public string ImgSrc
      {
         get
         { 
            return _imgSrc;
         }
         set
         {
            _imgSrc = value;
            if (_imgSrc != null && item != null)
            {
               var tsmi = (ToolStripMenuItem)item;
               tsmi.Image = Session.ImageCache.get(_imgSrc);
            }
         }
      }

      [XmlAttribute("imgRes")]
      public string ImgRes
      {
         get
         { 
            return _imgRes;
         }
         set
         {
            _imgRes = value;
            // An empty name, or a resource lookup that yields null, keeps the current image.
            if (!string.IsNullOrEmpty(_imgRes) && item != null)
            {
               System.Drawing.Image img = BWResourceManager.getResource<System.Drawing.Image>(_imgRes);
               if (img != null)
               {
                  var tsmi = (ToolStripMenuItem)item;
                  tsmi.Image = img;
               }
            }
         }
      }

      protected string _action = null;


      [XmlAttribute("action")]
      public string Action
      {
         get
         {
            return _action;
         }
         set
         {
            // Variables are resolved once, on assignment, so the getter returns the resolved text
            // rather than the attribute as written.
            _action = BWVars.resolveVars(value);
         }
      }

      /// <summary>
      /// The item must exist before the property re-assignments below, since each setter touches
      /// the item only when it is non-null. Its Name, which findCollection and tryFindItem search
      /// by, is the id or else the label. A null collection leaves the item unattached and only
      /// returned.
      /// </summary>
      public override ToolStripItem createItem(ToolStripItemCollection col, BWMenu m)
      {
         item = new ToolStripMenuItem();
         item.Tag = this;
         item.Name = _id != null ? _id : _label;
         item.Enabled = _enabled;
         item.Alignment = _align;

         Label = _label;
         Accel = _accel;
         ImgSrc = _imgSrc;
         ImgRes = _imgRes;

 
         ((ToolStripMenuItem)item).ShowShortcutKeys = true;

         initEvents(m);

         if (col != null)
            col.Add(item);

         return item;
      }
   
      /// <summary>
      /// Only events named mouseenter or mouseexit, in any case, are wired; other names are
      /// ignored. The method text is parsed anew on every firing and posted to the session's
      /// command queue rather than run inline.
      /// </summary>
      protected virtual void initEvents(BWMenu m)
      {
         if (events != null)
         {
            foreach (BWEvent evt in events.events)
            {
               var mtn = evt.Method;
               if (BWSysUtils.equalsIgnoreCase(evt.Name, "mouseenter"))
               {
                  item.MouseEnter += ((o, e1) =>
                  {
                     BWMethod mtd = BWMethod.parse(mtn, this, item);
                     BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, mtd));
                  });
               }
               else if (BWSysUtils.equalsIgnoreCase(evt.Name, "mouseexit"))
               {
                  item.MouseLeave += ((o, e1) =>
                  {
                     BWMethod mtd = BWMethod.parse(mtn, this, item);
                     BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, mtd));
                  });
               }          
              
            }   
         }

         if (_action != null)
         {
            // The handler reads _action at click time, so a later Action change takes effect
            // without re-wiring.
            item.Click += ((o, e) =>
            {
               // An action beginning with syscmd_, in any case, calls the public method of that
               // name on the UI controller by reflection with the parsed arguments. A name with no
               // such method does nothing, and an overloaded name makes GetMethod throw.
               if (_action.StartsWith("syscmd_", true, null))
               {
                  BWMethod mtd = BWMethod.parse(_action, this, item);
                  MethodInfo mi = Session.Controller.UIController.GetType().GetMethod(mtd.Name);
                  if (mi != null)
                     mi.Invoke(Session.Controller.UIController, mtd.ArgsArray);
               }
               else
               {
                  BWMethod mtd = BWMethod.parse(_action, this, item);
                  processMethod(mtd);
               }

            });
         }
         else if (m != null && m._action != null)
         {
            // With no action of its own, the item uses the menu's action, parsed with the menu and
            // this item's Tag, which holds this element.
            item.Click += ((o, e) =>
            {
               BWMethod mtd = BWMethod.parse(m._action, m, item.Tag);
               processMethod(mtd);
            });
         }
      }
   }

   [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML, TypeName = "mci")]
   [XmlRoot("mci", Namespace = BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
   public class BWCheckMenuItem : BWMenuItem
   {
      protected bool _checked;
      [XmlAttribute("checked")]
      public bool Checked
      {
         get
         {
            // Reads the live check state once the item exists, since CheckOnClick changes it
            // without going through this setter.
            return item != null ? ((ToolStripMenuItem)item).Checked : _checked;
         }
         set
         {
            _checked = value;
            if (item != null)
               ((ToolStripMenuItem)item).Checked = value;
         }
      }

      string _bind;
      [XmlAttribute("bind")]
      public string Bind {
         get {
            return _bind;
         }
         set {
            _bind = value;
         }
      }

      public override ToolStripItem createItem(ToolStripItemCollection col, BWMenu m)
      {
         item = base.createItem(col, m);
         var tsmi = (ToolStripMenuItem)item;
         tsmi.CheckOnClick = true;
         // Bind has the form a.b@c,d. Split on '.' and '@' it gives the two config keys bb[0] and
         // bb[1] and a comma-separated path, here ["c","d"]; fewer than three parts throw. The
         // initial state is read with _checked as the default and set before CheckedChanged is
         // hooked, so loading does not write back. Each later toggle is saved to the config.
         if (!string.IsNullOrEmpty(_bind))
         {
            string[] bb = _bind.Split( new char[] {'.', '@'});
            string[] path = bb[2].Split(new char[] { ',' });
            Checked = BWXmlConfig.getConfig(bb[0], bb[1]).getValue<bool>(_checked, path);
            tsmi.CheckedChanged += ((o, e) => {
               BWXmlConfig.getConfig(bb[0], bb[1]).setValue(tsmi.Checked, path);
            });
         }
         else
         {
            Checked = _checked;
         }
         return item;
      }
   }

   [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML, TypeName = "msub")]
   [XmlRoot("msub", Namespace = BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
   public class BWMenuSubItem  : BWMenuItem
   {
      /// <summary>
      /// Records, for each entry of items, which element name it was read from; XmlSerializer fills
      /// it through the choice identifier.
      /// </summary>
      [XmlIgnore()]
      public BWMenuElement.METypes[] MenuElemArray;
 
      [XmlElement("mi", typeof(BWMenuItem), Namespace = BWXmlNamespace.EXTENDED_HTML)]
      [XmlElement("mci", typeof(BWCheckMenuItem), Namespace = BWXmlNamespace.EXTENDED_HTML)]
      [XmlElement("msub", typeof(BWMenuSubItem), Namespace = BWXmlNamespace.EXTENDED_HTML)]
      [XmlElement("msep", typeof(BWMenuSeparator), Namespace = BWXmlNamespace.EXTENDED_HTML)]
      [XmlChoiceIdentifier("MenuElemArray")]
      public BWMenuElement[] items;

      /// <summary>
      /// Children are built into this item's drop-down list once it exists. Each child is first
      /// given this element's session and the same menu, so it can fall back to the menu's action.
      /// </summary>
      public override ToolStripItem createItem(ToolStripItemCollection col, BWMenu m)
      {
         item = base.createItem(col, m);
         if (items != null)
         {
            ToolStripItemCollection tmp = ((ToolStripMenuItem)item).DropDownItems;
            foreach (BWMenuElement child in items)
            {
               child.Session = _session;
               child.createItem(tmp, m);
            }
         }

         return item;
      }

      /// <summary>
      /// Left empty so a submenu header gets no click or mouse handlers, even when it declares an
      /// action or events.
      /// </summary>
      protected override void initEvents(BWMenu m)
      {
      }
   }

   [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML, TypeName = "msep")]
   [XmlRoot("msep", Namespace = BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
   public class BWMenuSeparator : BWMenuElement
   {
      /// <summary>
      /// A separator takes a name only when it has an id, and gets no label, alignment or events.
      /// </summary>
      public override ToolStripItem createItem(ToolStripItemCollection col, BWMenu m)
      {
         item = new ToolStripSeparator();
         if (this.Id != null)
            item.Name = Id;
         item.Tag = this;
         if (col != null)
            col.Add(item);
         return item;
      }
   }
}
