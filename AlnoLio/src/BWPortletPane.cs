/*
 * Arranges portlets inside one pane of the portal. create gives the pane a control: either a panel
 * from the BWPortletContainer stored in a parent SplitContainer's Tag, or a scrolling panel
 * filling the parent. It then tags the control with the pane and hooks c_Layout. On each layout
 * pass c_Layout collects the child controls tagged with portlets, sorted by ViewPos, and stacks
 * them top to bottom. Portlets without a preferred height get equal shares of the leftover space,
 * while every portlet's minimum height stays reserved.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;

namespace AlnoLio
{
    [XmlType(TypeName = "portletpane",
        Namespace = BWXmlNamespace.EXTENDED_HTML)]
    public class BWPortletPane : IDisposable
    {
        [XmlAttribute]
        public string px;  // percent x
        [XmlAttribute]
        public string py;  // percent y
        [XmlAttribute]
        public string dx;  // delta size dx
        [XmlAttribute]
        public string dy;  // delta size dy
        [XmlAttribute]
        public string id;
        [XmlAttribute]
        public string cls;
        [XmlAttribute]
        public int min = 0;
        [XmlIgnore]
        public Control _ctrl;

        public string radio;

        public BWPortletPane() { }

        /// <summary>
        /// Only panes inside a SplitContainer whose Tag holds a BWPortletContainer have a layout to
        /// restore; otherwise nothing happens.
        /// </summary>
        public virtual void restoreLayout(BWPortal rc, Control parent)
        {
            if (parent is SplitContainer)
            {
                BWPortletContainer pc = (BWPortletContainer)parent.Tag;
                if (pc != null)
                    pc.restoreLayout(this);
            }
        }

        public virtual Control create(BWPortal rc, Control parent)
        {
            // Here the parent's Tag must hold a BWPortletContainer; the cast throws
            // InvalidCastException for any other type.
            if (parent is SplitContainer)
            {
                BWPortletContainer pc = (BWPortletContainer)parent.Tag;
                _ctrl = pc.register(this);
            }
            else
            {
                Panel cSimple = new Panel();
                cSimple.Dock = DockStyle.Fill;
                cSimple.AutoScroll = true;
                cSimple.BorderStyle = BorderStyle.None;
                cSimple.Size = parent.ClientSize;
                parent.Controls.Add(cSimple);
                _ctrl = cSimple;
            }

            BWPortletDeco deco = rc.portletDeco;
            // Only a solid brush has a single color to copy, and other brush kinds make the pane
            // transparent. Without a portal background the control keeps its default color.
            if (deco.DEF_PORTAL_BACKGROUND != null)
            {
                if (deco.DEF_PORTAL_BACKGROUND is SolidBrush)
                {
                    _ctrl.BackColor = ((SolidBrush)deco.DEF_PORTAL_BACKGROUND).Color;
                }
                else
                {
                    _ctrl.BackColor = Color.Transparent;
                }
            }
            
            // The Tag links the control back to this pane, and the Layout handler reads the
            // portlets from the control's children.
            _ctrl.Tag = this;
            _ctrl.Layout += new LayoutEventHandler(c_Layout);
            rc.registerPane(this);
            return _ctrl;
        }

        /// <summary>
        /// Builds the list by insertion: each portlet goes before the first one with a greater
        /// ViewPos, so equal values keep child order. Example: children with ViewPos 2, 1, 2 give
        /// 1, 2 (first), 2 (second). Controls whose Tag is not a portlet are skipped.
        /// </summary>
        public static BWPortlet[] getPortlets(Control cc)
        {
            List<BWPortlet> ps = new List<BWPortlet>();
            foreach (Control c in cc.Controls)
            {
                if (c.Tag is BWPortlet)
                {
                    BWPortlet p = c.Tag as BWPortlet;
                    int insertPos = getInsertPos(p, ps);
                    if (insertPos < 0)
                        ps.Add(p);
                    else
                        ps.Insert(insertPos, p);
                }
            }
            return ps.ToArray();
        }

        /// <summary>
        /// Returns -1 when no listed portlet has a greater ViewPos, which the caller treats as
        /// append.
        /// </summary>
        private static int getInsertPos(BWPortlet p, List<BWPortlet> lst)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].ViewPos > p.ViewPos)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Only minimized portlets count, each with the deco's minHeight.
        /// </summary>
        public static int getMinHeight(Control c)
        {
            int h = 0;
            foreach (Control cs in c.Controls)
            {
                if (cs.Tag is BWPortlet)
                {
                    BWPortlet p = cs.Tag as BWPortlet;
                    if (p.VState == BWPortlet.ViewState.min)
                        h += p.portal.portletDeco.minHeight;
                }
            }
            return h;
        }

        /// <summary>
        /// Portlets with a positive preferred height are fixed; the rest share what is left.
        /// Example: client height 400 and spacing 1 leave 399, and preferred heights 100, 0 and 0
        /// give height 299 and a return value of 2.
        /// </summary>
        public static int getRemainingHeight(Control cc, out int height, BWPortletDeco pd)
        {
            BWPortlet[] ps = getPortlets(cc);
            int remain = cc.ClientSize.Height - pd.DEF_PORTLET_SPACE;
            int ph = 0;
            int hc = 0;
            foreach (BWPortlet p in ps)
            {
                int h = p.getPreferredHeight(remain, remain, pd);
                if (h > 0)
                    ph += h;
                else
                    hc++;
            }
            height = remain - ph;
            return hc;
        }

        public static void c_Layout(object sender, LayoutEventArgs e)
        {
            int flexHeight, ph;

            Control cc = sender as Control;
            // A control without width, without portlets, or without a configured portal is left as
            // it is.
            if (cc.Width < 1)
                return;

             BWPortlet[] ps = getPortlets(cc);

            if(ps==null || ps.Length==0)
                return;

            BWPortal portal = ps[0].portal;
            if (portal == null || portal.portletDeco == null)
                return;

            BWPortletDeco deco = portal.portletDeco;
            int flexCount = getRemainingHeight(cc, out flexHeight, deco);


            int pd = deco.DEF_PORTLET_SPACE;
            Rectangle r = new Rectangle(pd, pd, cc.ClientSize.Width - 2 * pd, 0);

            // Res starts as the usable height minus every portlet's minimum, so space stays
            // reserved for portlets still to be placed.
            int Res = cc.ClientSize.Height - deco.DEF_PORTLET_SPACE;
            int MaxHeight= cc.ClientSize.Height;


             foreach (BWPortlet p  in ps) {
                 if (p != null)
                 { 
                     Res -= p.getMinimumHeight(deco);
                 }
             }

            foreach(BWPortlet p in ps){
                if(p==null) {
                    continue;
                }
                int PsMinHeight = p.getMinimumHeight(deco);

                // Portlets that take up remaining space divide the leftover height evenly, but
                // each keeps at least its minimum height; minimized or maximized ones keep theirs.
                if(flexCount>0 && p.VState == BWPortlet.ViewState.normal && p.bSz.hasRemainingHeight())
                    ph = Math.Max(PsMinHeight,flexHeight/flexCount)  ; 
                else
                     ph = p.getPreferredHeight(Res+PsMinHeight,MaxHeight,deco);

                // Each slot includes one spacing unit, which is subtracted here and added back
                // when moving r.Y.
                ph -= deco.DEF_PORTLET_SPACE;
                // Caps the portlet at its own minimum plus the still unclaimed reserve, less
                // spacing.
                if(Res+PsMinHeight-pd<ph)
                    ph = Res+PsMinHeight-pd;

                r.Height = ph;
                if (p._ctrl != null && !p._ctrl.Disposing && !p._ctrl.IsDisposed)
                {
                    p._ctrl.Bounds = r;
                }
                // Only the part beyond the minimum, plus spacing, is taken from the reserve. Trace
                // with client height 400, spacing 1 and two flexible portlets of minimum 23: Res =
                // 399 - 46 = 353. The first gets 199 - 1 = 198 at y 1 and Res becomes 177; the
                // second gets 198 at y 200 and Res becomes 1.
                Res -= ph - PsMinHeight+pd;
                r.Y += ph + pd;

                // Portlets that would start below the client area are not positioned.
                if (r.Y >= MaxHeight)
                    break;
            }
        }

        /// <summary>
        /// Disposes every portlet whose control is a child of this pane's control.
        /// </summary>
        public void Dispose()
        {
            foreach (BWPortlet p in getPortlets(_ctrl))
            {
                p.dispose(true);
            }
        }

    }
}
