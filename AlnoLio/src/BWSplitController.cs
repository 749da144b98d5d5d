/*
 * Animates collapsing and restoring Panel1 of a SplitContainer when the user clicks an action area
 * at the top of the splitter. Hovering over that area widens the splitter into a badge that shows
 * an arrow and a vertical label. A click replaces the panels with bitmap snapshots, then a
 * WinForms Timer steps SplitterDistance toward 0 or back to the remembered distance and puts the
 * real child controls back when it stops. The control that had focus when the mouse was pressed
 * gets focus back on release. Dispose detaches every container handler and frees the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace AlnoLio
{
    public class BWSplitController
    {
		#region constants
        /// <summary>
        /// Splitter width used while the badge is shown, so the arrow and label fit.
        /// </summary>
        private const int SLIDING_BADGE_WIDTH = 30;
        public const int DEF_SLIDE_INTERVAL = 10;
		#endregion
		
		#region members
        /// <summary>
        /// True while the badge is shown; container_Paint draws only in this state.
        /// </summary>
        private bool _hasEntered;
        private SplitContainer _container;
        /// <summary>
        /// SplitterDistance when the last collapse started; it is the target when expanding and the
        /// base for a percentage step.
        /// </summary>
        private int _orgDist;
        /// <summary>
        /// Splitter width saved on mouse enter and restored when the badge hides; persisted badges
        /// never save it.
        /// </summary>
        private int _orgWidth;
        private bool _animating;
        /// <summary>
        /// Panel1MinSize at construction; a collapse sets it to 0 so the distance can reach 0, and
        /// a finished expand restores it.
        /// </summary>
        private int _panel1MinX = 0;
        private Control _focusedCtrl;
        /// <summary>
        /// -1 collapses, 1 expands, and any other value makes a tick do nothing.
        /// </summary>
        private int _slideDir = 0;

        /// <summary>
        /// A positive value is pixels per tick. A negative value is a percentage of _orgDist: -25
        /// with _orgDist 200 gives 200*25/100 = 50 px per tick.
        /// </summary>
        private int _slideStep = 10;
        /// <summary>
        /// Height of the clickable strip from the top of the splitter; zero or less means it is
        /// sized from the label (see getActionBounds).
        /// </summary>
        private int _actionHeight = 100;
        private int _slideInterval = DEF_SLIDE_INTERVAL;
        private string _lblShow = "Öffnen";
        private string _lblHide = "Schließen";

        private bool _persistLabel = false;
        private System.Windows.Forms.Timer _timer;

        /// <summary>
        /// Real child controls taken out of each panel while its snapshot is shown, and put back by
        /// endBuffer.
        /// </summary>
        private System.Collections.ArrayList _leftChilds;
        private System.Collections.ArrayList _rightChilds;

		public int SlideStep
		{
			get { return _slideStep; }
			set { _slideStep = value; }
		}

		public int ActionHeight
		{
			get { return _actionHeight; }
			set { _actionHeight = value; }
		}

		public int SlideInterval
		{
			get { return _slideInterval; }
			set 
			{ 
				_slideInterval = value;
				// Clamped to at least 1 because Timer.Interval rejects smaller values.
				if (_timer != null) _timer.Interval = Math.Max(_slideInterval,1);
			}
		}

		public string LabelShow
		{
			get { return _lblShow; }
			set { _lblShow = value; }
		}

		public string LabelHide
		{
			get { return _lblHide; }
			set { _lblHide = value; }
		}

		/// <summary>
		/// Read by the split container to suppress splitchanged during a slide.
		/// </summary>
		public bool Animating
		{
			get { return _animating; }
		}

		#endregion


		#region class methods
		
		/// <summary>
		/// .ctor - constructor
		/// </summary>
		public BWSplitController(SplitContainer container)
        {
            _container = container;
            _container.Paint+=new PaintEventHandler(container_Paint);
            _container.MouseDown += new MouseEventHandler(_container_MouseDown);
            _container.MouseUp += new MouseEventHandler(_container_MouseUp);
            _container.MouseEnter += new EventHandler(container_MouseEnter);            
            _container.MouseLeave += new EventHandler(container_MouseLeave);
            _container.MouseClick += new MouseEventHandler(container_MouseClick);
            _container.MouseMove += new MouseEventHandler(_container_MouseMove);
            // Captured here so it can be restored after a collapse has set it to 0.
            _panel1MinX = _container.Panel1MinSize;
            
            // The timer stays stopped until a click on the action area starts a slide.
            _timer = new Timer();
            _timer.Tick += new EventHandler(_timer_Tick); 
            _timer.Interval = _slideInterval;
            _container.TabStop = false; 
        }

        public void persistSlidingBadge()
        {
            // Keeps the badge always shown: the enter, leave and move handlers return early, so
            // the wide splitter is never reset.
            _persistLabel = true;
            _hasEntered = true;
            _container.SplitterWidth = SLIDING_BADGE_WIDTH;
        }

        #endregion

        #region IDisposable Member

		/// <summary>
		/// Instance Destructor
		/// </summary>
		public void Dispose()
		{
			// Removing a fresh delegate works because delegates compare equal when they have the
			// same target and method.
			_container.Paint -= new PaintEventHandler(container_Paint);
			_container.MouseDown -= new MouseEventHandler(_container_MouseDown);
			_container.MouseUp -= new MouseEventHandler(_container_MouseUp);
			_container.MouseClick-=new MouseEventHandler(container_MouseClick);
			_container.MouseEnter-=new EventHandler(container_MouseEnter);            
			_container.MouseLeave-=new EventHandler(container_MouseLeave);
			_container.MouseMove -= new MouseEventHandler(_container_MouseMove);

			if (_timer != null)
				_timer.Dispose ();
		}

        #endregion
       
		#region event handler        

        private void _timer_Tick(object sender, EventArgs e)
        {
			int newdist;

            // skip deceleration ticks
            if (_timer.Tag != null)
            {
                int slowIdx = (int)_timer.Tag;
                if (slowIdx > 0)
                {
                    _timer.Tag = --slowIdx;
                    return;
                }
                else
                {
                    _timer.Interval = _slideInterval;
                    _timer.Tag = null;
                }
            }
            
            switch (_slideDir)
            {
                case -1:          
                    int newMin = 0;
                    // The timer is stopped before the last distance is set, so Animating is
                    // already false and that final SplitterMoved raises splitchanged. Panel1 keeps
                    // its snapshot until the next expand.
                    int effectStep = (_slideStep > 0 ? _slideStep : -_orgDist * _slideStep / 100);
                    newdist = Math.Max(newMin, _container.SplitterDistance - effectStep);
                
                    if (newdist == newMin)
                    {
                        _animating = false;
                        _timer.Stop();
                        endBuffer(_container.Panel2, _rightChilds);
                    }
                    _container.SplitterDistance = newdist;
                    break;
    
                case 1:
                    // Moves toward the distance remembered at the last collapse. For example, 0 to
                    // 200 with a step of 10 takes 20 ticks, and then both panels get their real
                    // children back.
                    effectStep = (_slideStep > 0 ? _slideStep : -_orgDist * _slideStep / 100);
                    newdist = Math.Min(this._orgDist, _container.SplitterDistance + effectStep);

                    if (newdist == this._orgDist)
                    {
                        _animating = false;
                        _timer.Stop();
                        endBuffer(_container.Panel1, _leftChilds);
                        endBuffer(_container.Panel2, _rightChilds);
                        _container.Panel1MinSize = _panel1MinX;
                    }
                    _container.SplitterDistance = newdist;
                    break;
                
                default:
                    break;
            }
        }

        private void _container_MouseDown(object sender, MouseEventArgs e)
        {
            // Records the focused control of the top-level window before the splitter takes the
            // mouse.
            BWSysUtils.getFocusedControl(BWSysUtils.getToplevelCtrl(_container), ref _focusedCtrl);
        }

        private void _container_MouseUp(object sender, MouseEventArgs e)
        {
            // Gives focus back to the recorded control on release, unless the container itself had
            // it.
            if (_focusedCtrl != null && _focusedCtrl != _container)
                _focusedCtrl.Focus();
        }

        private void container_MouseLeave(object sender, EventArgs e)
        {
            // Leaving always resets the cursor, even for a persisted badge.
            _container.Cursor = Cursors.Default;
            if (_persistLabel)
                return;

            _hasEntered = false;
            _container.SplitterWidth = _orgWidth;
        }

        private void container_MouseEnter(object sender, EventArgs e)
        {
            if (_persistLabel)
                return;

            // The badge shows on enter only if the pointer is already in the action area;
            // otherwise MouseMove shows it later.
            _orgWidth = _container.SplitterWidth;

            Point mp = Control.MousePosition;
            
            mp = _container.PointToClient(mp);

            if (getActionBounds().Contains(mp))
            {
                _hasEntered = true;
                _container.SplitterWidth = SLIDING_BADGE_WIDTH;
            }
        }
        
        private System.Collections.ArrayList beginBuffer(Panel p, PictureBoxSizeMode m)
        {
            // Copies the child list before clearing the panel. The panel is drawn into a bitmap
            // shown by a docked PictureBox, and update locking keeps the swap from flickering.
            System.Collections.ArrayList childs = new System.Collections.ArrayList(p.Controls);
            Bitmap bmp = BWRenderUtils.drawToBitmap(p);
            PictureBox pb = new PictureBox();
            pb.Dock = DockStyle.Fill;
            pb.Image = bmp;
            pb.SizeMode = m;
            BWUpdateLock.Default.lockUpdate(p);
            p.Controls.Clear();
            p.Controls.Add(pb);
            BWUpdateLock.Default.unlockUpdate(p, true);
            return childs;
        }

        /// <summary>
        /// Disposes every snapshot PictureBox and its image, puts back the saved children in their
        /// original order and then empties the saved list.
        /// </summary>
        private void endBuffer(Panel p, System.Collections.ArrayList childs)
        {
            BWUpdateLock.Default.lockUpdate(p);
            Control[] old = new Control[p.Controls.Count];
            p.Controls.CopyTo(old, 0);
            p.Controls.Clear();
            foreach (Control c in old)
            {
                PictureBox pb = c as PictureBox;
                if (pb != null && !childs.Contains(pb))
                {
                    if (pb.Image != null) pb.Image.Dispose();
                    pb.Dispose();
                }
            }
            p.Controls.AddRange((Control[])childs.ToArray(typeof(Control)));
            BWUpdateLock.Default.unlockUpdate(p, true);
            childs.Clear();
        }
        
        private void container_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicks are ignored while a slide is running. An open Panel1 collapses, with Normal
            // size mode so its snapshot is clipped rather than squeezed as it narrows, and Panel2
            // stretches. When already collapsed, only Panel2 is snapshotted, since Panel1 still
            // shows the snapshot from the collapse.
            if (!_animating && getActionBounds().Contains(e.Location))
            {
                    if(_container.SplitterDistance>0)
                    {
                        _leftChilds = beginBuffer(_container.Panel1, PictureBoxSizeMode.Normal);
                        _rightChilds = beginBuffer(_container.Panel2, PictureBoxSizeMode.StretchImage);
                        
                        _container.Panel1MinSize = 0;                    
                        if(!this._persistLabel)
                            _container.SplitterWidth = this._orgWidth;
                        _orgDist = _container.SplitterDistance;
                        _slideDir = -1;
                        _animating = true;
                        _timer.Start();
                    }
                    else
                    {
                        _rightChilds = beginBuffer(_container.Panel2, PictureBoxSizeMode.StretchImage);
                        
                        if(!this._persistLabel)
                            _container.SplitterWidth = this._orgWidth;
                        _slideDir = 1;
                        _animating = true;
                        _timer.Start();
                    }
            }
            // Focus goes to Panel1 after every click, inside the action area or not.
            _container.Panel1.Focus();
        }

        void _container_MouseMove(object sender, MouseEventArgs e)
        {
            Rectangle ar = this.getActionBounds();

            // Hand cursor over the action area, split cursor over the rest of the splitter;
            // elsewhere the cursor is left as it is.
            if (ar.Contains(e.Location))
            {
                _container.Cursor = Cursors.Hand;
            }
            else if (_container.SplitterRectangle.Contains(e.Location))
            {
                if (_container.Orientation == Orientation.Horizontal)
                    _container.Cursor = Cursors.HSplit;
                else
                    _container.Cursor = Cursors.VSplit;
            }

            if (_persistLabel)
                return;

            // Shows or hides the badge as the pointer crosses the edge of the action area.
            if (!_hasEntered)
            {
                
                if (ar.Contains(e.Location))
                {
                    _hasEntered = true;
                    _container.SplitterWidth = SLIDING_BADGE_WIDTH;
                }
            }
            else
            {
                if (!ar.Contains(e.Location))
                {
                    _hasEntered = false;
                    _container.SplitterWidth = _orgWidth;
                }
            }
           
        }


        private void container_Paint(object sender, PaintEventArgs e)
        {
            
            if (_hasEntered)
            {    
                Rectangle sr = _container.SplitterRectangle;
                // An open panel shows a west arrow and the hide label, a collapsed one an east
                // arrow and the show label, both drawn vertically at fixed heights near the top.
                if (_container.SplitterDistance > 0)
                {    
                    Cursors.PanWest.Draw(e.Graphics, new Rectangle(sr.X, 10, sr.Width, 15));
                    StringFormat sf = new StringFormat(StringFormatFlags.DirectionVertical);
                    e.Graphics.DrawString(_lblHide, SystemFonts.MenuFont, Brushes.Black, sr.X + 5, 40, sf); 

                }
                else
                {
                    Cursors.PanEast.Draw(e.Graphics, new Rectangle(sr.X, 10, sr.Width, 15));
                    StringFormat sf = new StringFormat(StringFormatFlags.DirectionVertical);
                    e.Graphics.DrawString(_lblShow, SystemFonts.MenuFont, Brushes.Black, sr.X + 5, 40, sf);
                }
            }
        }

        private Rectangle getActionBounds()
        {
            Rectangle r = _container.SplitterRectangle;
            int height = _actionHeight;

            if (_actionHeight <= 0)
            {
                if (_container.SplitterDistance > 0)
                    height = TextRenderer.MeasureText(this._lblHide, SystemFonts.MenuFont).Width + 40;
                else
                    height = TextRenderer.MeasureText(this._lblShow, SystemFonts.MenuFont).Width + 40;
            }
            return new Rectangle(r.X, 0, r.Width, height);
        }
		#endregion
	}	

}
