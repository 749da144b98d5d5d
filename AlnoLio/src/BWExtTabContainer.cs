/*
 * A horizontally scrolling strip of tab controls held in an inner panel. Tabs are sized to share
 * the width within the minimum and maximum from the render parameters, and they overlap by one
 * pixel. Scrolling moves the panel to a negative left position: _idxOffset counts the tabs hidden
 * on the left, and _xOffset is the matching pixel position that OnLayout applies. Soft scrolling
 * sets the target index at once and lets the timer move _xOffset toward it. Predicate-based
 * methods find tabs to add, select, close or remove, and they keep the parent strip's prev/next
 * buttons in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Drawing.Design;


using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
    public class BWExtTabContainer : Control
    {
        public event BWExtTabDelegate OnCloseRequest;
        public event BWExtTabDelegate OnSelectRequest;
        public event BWExtTabDelegate OnUndockRequest;

        private static BWExtTab DUMMY_TAB = new BWExtTab(string.Empty);

        /// <summary>
        /// Shared with every added tab through setRenderParams; supplies tab widths, scroll delay
        /// and step, brushes and pens.
        /// </summary>
        internal BWExtTabStripRenderParams _erpms = BWExtTabStripRenderParams.Default;
        private Timer _timer = new Timer();
        /// <summary>
        /// Holds the tabs and is the control that moves when scrolling.
        /// </summary>
        internal Control _tabPanel = new Ittc();
        internal int _tabWidth = 300;
        internal int _totalScrollTabs = 0;
        /// <summary>
        /// Pixel left of the inner panel, zero or negative; e.g. _idxOffset 2 with _tabWidth 150
        /// gives -300.
        /// </summary>
        internal int _xOffset = 0;
        /// <summary>
        /// Number of tabs scrolled past the left edge; this is the target that soft scrolling
        /// animates toward.
        /// </summary>
        internal int _idxOffset = 0;
        /// <summary>
        /// While true, tab relayout is skipped so tab widths stay fixed during the animation.
        /// </summary>
        internal bool _softScrolling = false;

        internal BWExtTabContainer(BWExtTabStripRenderParams p)
        {
            _erpms = p;
            _tabWidth = _erpms._maxTabWidth;
            // The timer runs only between softScroll and the tick that finds no distance left.
            _timer.Interval = _erpms._tabScrollDelay;
            _timer.Tick += _timer_Tick;

            Padding = Padding.Empty;
            Margin = Padding.Empty;

            // In glass mode the background is left unpainted, and WndProc lets hit tests fall
            // through.
            if (BWExtTabStrip.GlassMode)
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                BackColor = Color.Transparent;
            }

            _tabPanel.Paint += _tabPanel_Paint;
            _tabPanel.Padding = Padding.Empty;
            _tabPanel.Layout += _tabPanel_Layout;
            Controls.Add(_tabPanel);
        }

        /// <summary>
        /// Returns the first child in panel order whose IsSelected is true, or null when none is.
        /// </summary>
        internal BWExtTab Selection
        {
            get
            {
                foreach (Control c in _tabPanel.Controls)
                {
                    BWExtTab t = c as BWExtTab;
                    if (t.IsSelected) return t;
                }
                return null;
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Shifting the panel left by |_xOffset| and widening it by the same amount keeps its
            // right edge on the container's right edge.
            _tabPanel.SetBounds(_xOffset, 0, Width - _xOffset, Height);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // When the container grows, fewer tabs need to be hidden; e.g. Width 600 with min
            // width 100 fits 6, so 8 tabs leave an excess of 2, and an offset of 4 drops to 2.
            if (_idxOffset > 0)
            {
                int totalTabsInWidth = (int)Math.Floor((double)Width / (double)_erpms._minTabWidth);
                int excessTabsOffset = Math.Max(_tabPanel.Controls.Count - totalTabsInWidth, 0);

                if (excessTabsOffset < _idxOffset) _idxOffset = excessTabsOffset;
            }

            // Recomputing from the index drops any partial pixel offset left by scroll or by soft
            // scrolling.
            _xOffset = -_idxOffset * _tabWidth;
            base.OnSizeChanged(e);
            updateButtons();
        }

        private void _tabPanel_Paint(object sender, PaintEventArgs e)
        {
            if (!BWExtTabStrip.GlassMode) e.Graphics.FillRectangle(_erpms._brushBackTabStrip, e.ClipRectangle);

            // Bottom border line across the whole panel.
            e.Graphics.DrawLine(_erpms._penBorder, 0, _tabPanel.Height - 1, _tabPanel.Width, _tabPanel.Height - 1);
        }

        private void _tabPanel_Layout(object sender, LayoutEventArgs e)
        {
            long yOffset = 0;
            // renderHeight is half the height and yOffset the remainder, so a height of 25 gives
            // tabs 24 pixels tall at y 1.
            long renderHeight = Math.DivRem(Height, 2, out yOffset);

            if (_softScrolling) return;
            if (_tabPanel.Controls.Count == 0) return;

            // E.g. width 900 with 4 tabs gives 225, kept if within the bounds; with 20 tabs, 45 is
            // raised to the minimum and the tabs overflow into scrolling.
            int desiredTabwidth = Width / _tabPanel.Controls.Count;
            int oldTabWidth = _tabWidth;

            if (desiredTabwidth < _erpms._minTabWidth) _tabWidth = _erpms._minTabWidth;
            else if (desiredTabwidth > _erpms._maxTabWidth) _tabWidth = _erpms._maxTabWidth;
            else _tabWidth = desiredTabwidth;

            int left = 0;
            foreach (Control c in _tabPanel.Controls)
            {
                c.SetBounds(left, (int)yOffset, _tabWidth, (int)renderHeight * 2);
                // Each tab starts one pixel before the previous one ends, so neighbours share a
                // border column; updateButtons subtracts these shared pixels.
                left += _tabWidth - 1;
            }

            // Repaints only when the computed width changed.
            if (_tabWidth != oldTabWidth) _tabPanel.Refresh();
        }

        /// <summary>
        /// Pixel-only shift that leaves _idxOffset alone; the next scrollTab or size change
        /// recomputes _xOffset from the index.
        /// </summary>
        internal void scroll(int dx)
        {
            _xOffset += dx;
            PerformLayout();
        }

        /// <summary>
        /// Positive dx moves back toward the first tab, and negative dx reveals later tabs; the
        /// jump happens in one layout.
        /// </summary>
        internal void scrollTab(int dx)
        {
            _idxOffset -= dx;
            _xOffset = -_idxOffset * _tabWidth;

            updateButtons();
            PerformLayout();
        }

        /// <summary>
        /// Same sign convention as scrollTab; calls made while an animation runs are ignored.
        /// </summary>
        internal void softScroll(int tabs)
        {
            if (!_softScrolling)
            {
                _softScrolling = true;
                _idxOffset -= tabs;
                updateButtons();
                _totalScrollTabs = tabs;
                _timer.Start();
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // virtualOffset + _xOffset is the distance from the target position -virtualOffset;
            // when it is negative, the panel sits too far left and moves right.
            int virtualOffset = _idxOffset * _tabWidth;
            int scrollDelta = 0;

            // A positive setting is pixels per tick; a negative one divides the tab width, e.g. -4
            // with width 200 gives 50 pixels.
            int step = _erpms._tabScrollStep > 0 ? _erpms._tabScrollStep : _tabWidth / -_erpms._tabScrollStep;

            if (virtualOffset + _xOffset < 0)
            {
                scrollDelta = Math.Max(-step, virtualOffset + _xOffset);
            }
            else
            {
                scrollDelta = Math.Min(step, virtualOffset + _xOffset);
            }

            _xOffset -= scrollDelta;
            PerformLayout();

            // The animation stops on the first tick that finds no distance left, one tick after
            // the target is reached.
            if (scrollDelta == 0)
            {
                _softScrolling = false;
                _totalScrollTabs = 0;
                _timer.Stop();
            }
        }

        /// <summary>
        /// Prev is enabled when any tab is hidden on the left. Next is enabled when the remaining
        /// tabs are wider than the container; e.g. 10 tabs, offset 3, width 100: 7*100-9 = 691 &gt;
        /// 600. Missing buttons are skipped.
        /// </summary>
        internal void updateButtons()
        {
            if(Parent != null)
            {
                if (_tabPanel.Controls.Count > 0)
                {
                    bool enablePrevButton = _idxOffset > 0;
                    int pixelsSummary = _tabPanel.Controls.Count - 1;
                    bool enableNextButton = (_tabPanel.Controls.Count - _idxOffset) * _tabWidth - pixelsSummary > Width;

                    ToolStripItem prev_btn = (Parent as BWExtTabStrip).Items["ts_prev"];
                    ToolStripItem next_btn = (Parent as BWExtTabStrip).Items["ts_next"];

                    if (prev_btn != null) prev_btn.Enabled = enablePrevButton;
                    if (next_btn != null) next_btn.Enabled = enableNextButton;
                }
            }
        }

        /// <summary>
        /// Renames the dropdown item keyed by name under ts_procs, with a trimmed label; nothing
        /// happens if either is absent.
        /// </summary>
        internal void updatePrcList(string name, string text)
        {
            if (Parent!=null && (Parent as BWExtTabStrip).Items["ts_procs"] is ToolStripDropDownButton ddb)
            {
                if (ddb.DropDownItems[name] is ToolStripItem target) target.Text = _erpms.trimPrcListLabel(text);
            }
        }

        public void scrollIntoView(BWExtTab t, bool soft)
        {
            // A negative value means the tab is hidden on the left, and scrolling back by exactly
            // that much makes it the first visible tab.
            int indexInVisibleSpace = _tabPanel.Controls.IndexOf(t) - _idxOffset;
            Control.ControlCollection tabs = _tabPanel.Controls;

            if (indexInVisibleSpace < 0) // move back
            {
                if (soft) softScroll(-indexInVisibleSpace); else scrollTab(-indexInVisibleSpace);
            }
            else if (indexInVisibleSpace > 0) // move forward
            {
                // Tries 0, 1, 2... tab shifts from the target offset until the tab's right edge
                // lands inside the width, and scrolls by the first shift count that fits.
                for (int shifts = 0; shifts < tabs.Count; shifts++)
                {
                    int visibleOffset = -_idxOffset * _tabWidth;
                    if (visibleOffset - shifts * _tabWidth + t.Right < Width)
                    {
                        if (shifts > 0)
                        {
                            if (soft) softScroll(-shifts); else scrollTab(-shifts);
                        }
                        return;
                    }
                }

                // If no shift count fits, it scrolls so only the last tab's slot leads.
                if (tabs.Count > 0)
                {
                    int shifts = tabs.Count - 1;
                    if (soft) softScroll(-shifts); else scrollTab(-shifts);
                }
            }
        }

    /// <summary>
    /// Places t right after the run of tabs whose group is gn; e.g. groups A,A,B with gn A gives
    /// A,A,t,B. Tabs without a group don't end the run, and t is appended when the group is absent
    /// or the run reaches the end.
    /// </summary>
    private void insert(BWExtTab t, string gn)
    {
        bool passedSelection = false;
        bool added = false;
        List<Control> set = new List<Control>();

        foreach (Control c in _tabPanel.Controls)
        {
            if (c is BWExtTab)
            {
               BWPrcInfo i = (c as BWExtTab).CurrentProcess;

               if (!string.IsNullOrEmpty(i?.GroupID))
               {
                      if (!passedSelection)
                      {
                            if (i.GroupID.Equals(gn)) passedSelection = true;
                      }
                      else if (!added)
                      {
                                 if (!i.GroupID.Equals(gn))
                                 {
                                        added = true;
                                        set.Add(t);
                                 }
                      }
               }
            }

            set.Add(c);
        }

        if (!added) set.Add(t);

        // The panel is rebuilt from the ordered list, with the state from deferUpdate handed back
        // to resumeUpdate.
        int savedState = Win32.deferUpdate(_tabPanel);
                    _tabPanel.Controls.Clear();

                    _tabPanel.Controls.AddRange(set.ToArray());

                    Win32.resumeUpdate(_tabPanel, savedState, false);
        }

        public BWExtTab add(BWExtTab t)
        {
            // Render parameters are applied before the tab is placed so its first layout uses
            // them.
            t.setRenderParams(_erpms);

            string tgn = t.CurrentProcess?.GroupID;

            if (string.IsNullOrEmpty(tgn)) _tabPanel.Controls.Add(t); 
                    else insert(t, tgn);

            updateButtons();
            return t;
        }
    
        /// <summary>
        /// Returns the first tab the predicate accepts, or null.
        /// </summary>
        public BWExtTab getTab( BWExtTabDelegate d)
        {
            foreach (Control c in _tabPanel.Controls)
            {
                BWExtTab t = c as BWExtTab;
                if (d(t))
                {
                    return t;
                }
            }

            return null;
        }

        public int removeAll( BWExtTabDelegate d )
        {
            int result = 0;

            int i = 0;

            // The index advances only when a tab is kept, because removal shifts the later tabs
            // down.
            while( i < _tabPanel.Controls.Count )
            {
                BWExtTab t = _tabPanel.Controls[i] as BWExtTab;
                if( d(t) )
                {
                    result++;

                    // If the tab being removed is the last one and it is the first visible one,
                    // scrolling back one keeps a tab in view.
                    bool scrollTabBack = _idxOffset > 0 && t.IsLast && t.Index == _idxOffset;
                    if (scrollTabBack) scrollTab(1);

                    _tabPanel.Controls.Remove(t);
                }
                else i++;
            }

            if (result > 0) _tabPanel.Refresh();

            return result;
        }

        /// <summary>
        /// Only the first match is handled.
        /// </summary>
        public void remove( BWExtTabDelegate d )
        {
            foreach( Control c in _tabPanel.Controls )
            {
                BWExtTab t = c as BWExtTab;
                if( d(t) )
                {
                    bool scrollTabBack = _idxOffset > 0 && t.IsLast && t.Index == _idxOffset;
                    if( scrollTabBack ) scrollTab(1);
                    // Disposing the tab takes it out of _tabPanel.Controls; the loop breaks right after,
                    // so the collection is not enumerated again after the change.
                    t.Dispose();
                    _tabPanel.Refresh();
                    break;
                }
            }
        }

        /// <summary>
        /// Scrolls the first match into view before selecting it.
        /// </summary>
        public void select( bool soft, BWExtTabDelegate d )
        {
            foreach( Control c in _tabPanel.Controls )
            {
                BWExtTab t = c as BWExtTab;
                if( d(t) )
                {
                    scrollIntoView(t, soft);

                    t.select(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first matching tab changes its busy state.
        /// </summary>
        public void setBusy( bool busy, TabBusyLevel lvl, BWExtTabDelegate d )
        {
            foreach( Control c in (_tabPanel.Controls) )
            {
                BWExtTab t = c as BWExtTab;
                if (d(t))
                {
                    t.setBusy(busy, lvl);
                    break;
                }
            }
        }

        /// <summary>
        /// The scroll offsets are left unchanged.
        /// </summary>
        public void clear()
        {
            _tabPanel.Controls.Clear();
        }

        /// <summary>
        /// Returns true when no handler is attached; otherwise returns the handler's answer, which
        /// for several handlers is the last one's.
        /// </summary>
        internal bool fireSelect(BWExtTab t)
        {
            if (OnSelectRequest != null)
            {
                bool result = OnSelectRequest(t);
                if (!result) return false;
            }
            return true;
        }

        /// <summary>
        /// The tab is removed only when a handler exists and approves; with no handler it stays.
        /// </summary>
        internal bool fireClose(BWExtTab t)
        {
            if(OnCloseRequest != null)
            {
                if(OnCloseRequest(t))
                {
                    bool scrollTabBack = _idxOffset > 0 && t.IsLast && t.Index == _idxOffset;
                    if (scrollTabBack) scrollTab(1);

                    _tabPanel.Controls.Remove(t);
                    _tabPanel.Refresh();
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports the handler's answer and returns false without one; the tab collection is not
        /// changed here.
        /// </summary>
        internal bool fireUndock(BWExtTab t)
        {
            if (OnUndockRequest != null)
            {
                if (OnUndockRequest(t))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In glass mode, answering hit tests with HTTRANSPARENT sends mouse input to the window
        /// beneath.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (BWExtTabStrip.GlassMode && m.Msg == Win32.WM_NCHITTEST)
                m.Result = new System.IntPtr(Win32.HTTRANSPARENT);
            else base.WndProc(ref m);
        }
    }
}
