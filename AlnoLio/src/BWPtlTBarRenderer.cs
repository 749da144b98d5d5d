/*
 * Draws the portlet toolbar over the decoration's title bar brush, without a border. In the
 * default Flat mode button backgrounds are skipped, so only the images show. An image whose Tag
 * holds a hover image switches to it while its item is selected. In System mode, untagged images
 * are drawn with the decoration's transparency alpha unless that is 1 or the item is selected.
 */
using System.Drawing;
using System.Windows.Forms;


namespace AlnoLio
{
    class BWPtlTBarRenderer : ToolStripSystemRenderer
    {
        internal enum Mode { Flat = 0, System = 1 };
        /// <summary>
        /// Static, so one setting applies to every toolbar renderer.
        /// </summary>
        internal static Mode ViewMode = Mode.Flat;

        /// <summary>
        /// Read once from the decoration; at 0, untagged images of unselected items are not drawn
        /// at all in System mode.
        /// </summary>
        private float _alpha;
        private BWPortletDeco _deco;

        internal BWPtlTBarRenderer(BWPortletDeco deco)
        {
            this._deco = deco;
            _alpha = _deco.DEF_SYS_TRANS_ALPHA;
        }

        public void DrawToolStripBorder(ToolStripRenderEventArgs args)
        {
            // Do nothing - No border on this ToolStrip
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Avoid the border being set by setting this 
            // event handler to do nothing.
        }
        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            if (ViewMode != Mode.Flat) base.OnRenderDropDownButtonBackground(e);
        }
        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            if (ViewMode != Mode.Flat) base.OnRenderButtonBackground(e);
        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            base.OnRenderItemText(e);
        }
        /// <summary>
        /// Label backgrounds are never painted, so the title bar fill shows through.
        /// </summary>
        protected override void OnRenderLabelBackground(ToolStripItemRenderEventArgs e)
        {
        }

        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            if (e.Image != null && e.Image.Tag != null)
            {
                if (e.Item.Selected)
                {
                    System.Drawing.Image imgOver = e.Image.Tag as Image;
                    e.Graphics.DrawImage(imgOver, e.ImageRectangle, 0, 0, imgOver.Width, imgOver.Height, GraphicsUnit.Pixel);
                }
                else
                {
                    base.OnRenderItemImage(e);
                }
            }
            else if (ViewMode != Mode.System || _alpha == 1.0f || e.Item.Selected) base.OnRenderItemImage(e);
            else if (_alpha > 0f && e.Image != null)
                BWRenderUtils.drawSysTransImg(e.Graphics, e.Image, e.ImageRectangle);
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            e.Graphics.FillRectangle(_deco.bTitleBar, e.AffectedBounds);
        }
    }
}
