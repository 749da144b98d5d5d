/*
 * Makes a toolbar text box stretch over the owner strip's spare horizontal width, shared evenly
 * among all such boxes and never narrower than its default width.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio {
public class ToolStripSpringTextBox: ToolStripTextBox {
  public override System.Drawing.Size GetPreferredSize( System.Drawing.Size constrainingSize ) {
    // On the overflow menu or a vertical strip the box keeps its default size.
    if( IsOnOverflow || Owner.Orientation == Orientation.Vertical ) {
      return DefaultSize;
    }
    int capacity = this.Owner.DisplayRectangle.Width;
    
    if( this.Owner.OverflowButton.Visible ) {
      capacity = capacity - Owner.OverflowButton.Width -
        Owner.OverflowButton.Margin.Horizontal;
    }
    int springs = 0;
    foreach( ToolStripItem item in Owner.Items ) {
      if( item.IsOnOverflow ) continue;

      if( item is ToolStripSpringTextBox ) {
        springs += 1;
        capacity -= item.Margin.Horizontal;
      } else {
        capacity = capacity - item.Width - item.Margin.Horizontal;
      }
    }
    // Example: display width 500, overflow button hidden, one button 100 wide with margins 2, two
    // spring boxes with margins 2 each: 500-102-2-2 = 394, split into 197 per box.
    if( springs > 1 ) capacity = capacity / springs;

    if( capacity < DefaultSize.Width )
      capacity = DefaultSize.Width;
    // Height comes from the base calculation; only the width is replaced.
    Size size = base.GetPreferredSize( constrainingSize );
    size.Width = capacity;
    return size;
  }
}

} // EOF
