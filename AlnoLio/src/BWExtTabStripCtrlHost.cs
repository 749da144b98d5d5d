/*
 * Hosts a control as a tool strip item whose width is whatever the owner's other items leave free
 * and whose height comes from the hosted tab container's strip height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio {
    public class BWExtTabStripCtrlHost : ToolStripControlHost {
        public BWExtTabStripCtrlHost(Control c) : base(c) {
            this.Margin = Padding.Empty;
            this.Padding = Padding.Empty;
        }
        public override Size GetPreferredSize(Size proposedSize) {
            int itemWidths = 0;
            // Sums the preferred widths plus horizontal margins of every other item.
            foreach (ToolStripItem item in this.Owner.Items) {
                if (item != this) {
                    itemWidths += item.GetPreferredSize(proposedSize).Width;
                    itemWidths += item.Margin.Horizontal;
                }
            }
            int stripHeight = Control != null ? ((Control as BWExtTabContainer)._erpms._stripHeight) : 27;
            long remainder = 0;
            long halfHeight = System.Math.DivRem(stripHeight, 2L, out remainder);
            // Even heights gain one pixel and odd heights stay as they are: 26 gives 2*13+1 = 27,
            // and 27 also gives 27.
            return new Size(Owner.DisplayRectangle.Width - itemWidths, (int)(2 * halfHeight + System.Math.Max(remainder, 1)));
        }
    }
}
