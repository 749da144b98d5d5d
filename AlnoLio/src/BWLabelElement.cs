/*
 * Models a label's content for XML as text runs and link runs, where a link also carries a cmd
 * attribute. It also provides two property-grid converters and the LinkLabel subclass that shows a
 * label. AlignmentConverter offers the ContentAlignment names as a fixed drop-down.
 * TargetConverter lists the names of the label control's siblings but still accepts typed values.
 * BWLabelCtrl hands each window message to BWCtrl.preProcessMsg before LinkLabel sees it, and
 * paints itself when disabled or when empty in the designer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AlnoLio
{
    #region label model classes
    [XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML)]
    public class BWLabelElement
    {
        /// <summary>
        /// Serialized as the element's text content, not as an attribute or child element.
        /// </summary>
        [XmlText]
        public string text;
    }

    [XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML)]
    public class BWLabelLink : BWLabelElement
    {
        [XmlAttribute]
        public string cmd=string.Empty;
    }

    [XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML)]
    public class BWLabelText : BWLabelElement
    {
    }
    #endregion

    public class AlignmentConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string[] ss=Enum.GetNames(typeof(ContentAlignment));
            return new StandardValuesCollection(ss);
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    public class TargetConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Requires the edited instance to be a BWLabel whose control has a parent; the label's
            // own control is left out of the list.
            BWLabel lbl=context.Instance as BWLabel;
            List<string> l=new List<string>();
            Control parent=lbl._ctrl.Parent;
            foreach (Control c in parent.Controls)
            {
                if (c==lbl._ctrl) continue;
                l.Add(c.Name);
            }
            return new StandardValuesCollection(l);
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // False lets the user type a control name that is not in the offered list.
            return false;
        }
    }

    class BWLabelCtrl : LinkLabel
    {
        /// <summary>
        /// One font object shared by every instance, fetched once through BWFontFactory from the
        /// control default font.
        /// </summary>
        private static Font DEF_FONT=BWFontFactory.get(DefaultFont);
        private Color _cbSet=Color.Transparent;
        public BWLabelCtrl()
        {
            Font=DEF_FONT;
            BackColor=Color.Transparent;
        }
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // The old link ranges are cleared first, so none of them point at positions in the
                // new text.
                clearLinks();
                base.Text=value;
            }
        }
        
        internal void clearLinks()
        {
            Links.Clear();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Enabled)
            {
                base.OnPaint(e);
            }
            else
            {
                // A disabled label skips LinkLabel painting: the background is blanked and the
                // whole text is drawn in the system grey with the label's own alignment.
                Brush brush=SystemBrushes.GrayText;
                StringFormat format=BWRenderUtils.initStringFormat(new StringFormat(), TextAlign);
                BWRenderUtils.blank(this, e.Graphics);
                e.Graphics.DrawString(Text, Font, brush, ClientRectangle, format);
            }
            // In the designer an empty label gets a blue placeholder text so it can still be seen.
            if (Site!=null && Site.DesignMode)
            {
                if (string.IsNullOrEmpty(Text))
                {
                    e.Graphics.DrawString("[Label]", SystemFonts.DefaultFont, Brushes.Blue, e.ClipRectangle, StringFormat.GenericDefault);
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            // When preProcessMsg returns true the message counts as handled and LinkLabel never
            // receives it.
            if (BWCtrl.preProcessMsg(this, ref m))
                return;
            base.WndProc(ref m);
        }
    }
}
