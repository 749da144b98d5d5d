/*
 * Draggable divider that resizes the controls on either side of it. Pressing the mouse captures
 * it, highlights the divider and records the press point. Each move while captured shifts the
 * divider, clamped to the span from the first control's start to the second control's end, and
 * changes the two neighbours' sizes by equal and opposite amounts. Parent redraw is deferred
 * during the change and resumed afterwards. Releasing the mouse ends capture and restores the
 * colour.
 */
using System.Windows.Forms;
using System.Drawing;

namespace AlnoLio
{
	public class BWSplitterCtrl : System.Windows.Forms.Control 
	{
        Point _pt;
        internal Orientation _ori       = Orientation.Vertical;
        internal Control _cFirst        = null;
        internal Control _cSecond       = null;

        public BWSplitterCtrl()
        {
            BackColor   = SystemColors.InactiveBorder;
        }

        protected override void OnMouseDown( MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Dragging starts only after BWSplitter has linked both neighbours.
            if ( _cFirst != null && _cSecond != null)
            {
                Capture             = true;
                BackColor           = SystemColors.ActiveBorder;
                _pt                 = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Capture)
            {
                int baseCnt    = Win32.deferUpdate(this.Parent);
                switch (_ori)
                {
                    case Orientation.Vertical:
                        // _pt is in the divider's own coordinates and the divider moves along with
                        // the mouse, so this is the movement since the previous event, not since
                        // the press.
                        int deltaX  = e.X - _pt.X;
                        // Example: divider Left 200, first control Left 50, delta -180. Since 20 <
                        // 50, deltaX becomes 50-200 = -150, and the first control's width shrinks
                        // to 0.
                        if (deltaX < 0)
                        {
                            //offset < 0
                            if (Left + deltaX < _cFirst.Left)
                                deltaX  = _cFirst.Left - Left;
                        }
                        else if (Right + deltaX > _cSecond.Right)
                        //offset > 0
                            deltaX  = _cSecond.Right - Right;

                        // The first control now ends where the divider starts. The second starts
                        // at the divider's right edge and loses the width the first gained.
                        Left        += deltaX;
                        _cFirst.Width     = Left - _cFirst.Left;
                        _cSecond.Left     = Right;
                        _cSecond.Width     -= deltaX;
                        break;

                    case Orientation.Horizontal:
                        int deltaY   = e.Y - _pt.Y;
                        if (deltaY < 0)
                        {
                            //offset < 0
                            if (Top + deltaY < _cFirst.Top)
                                deltaY  = _cFirst.Top - Top;    //limit to top of cFirst
                        }
                        else
                        {
                            
                            if (Bottom + deltaY > _cSecond.Bottom)
                                deltaY  = _cSecond.Bottom - Bottom; //limit to bottom of cSecond
                        }
                        //delta is always determined by cFirst; cSecond will always grow/shrink the exact opposite
                        Top         += deltaY;                          //move the divider
                        _cFirst.Height    = Top - _cFirst.Top;          //grow/shrink cFirst to the same height as divider
                        // Bounds sets top and height in one call, so the second control keeps its
                        // bottom edge.
                        _cSecond.Bounds   = new Rectangle(_cSecond.Left, Bottom, _cSecond.Width, _cSecond.Height - deltaY);//shrink/grow cSecond by -deltaY and move it below divider
                        break;
                }
                // Resumes redraw with the count returned by deferUpdate, then Update paints the
                // parent's invalidated areas at once.
                Win32.resumeUpdate(this.Parent, baseCnt, false);
                Parent.Update();
            }
        }

        protected override void OnMouseUp( MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Capture and colour are reset on every mouse-up, even when no drag was started.
            Capture     = false;
            BackColor   = SystemColors.InactiveBorder;
        }
    }
}
