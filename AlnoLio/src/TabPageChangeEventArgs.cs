/*
 * Carries the current tab and the about-to-be-selected tab for a tab change, with a writable
 * Cancel flag, false by default, for handlers to report cancellation.
 */
using System;
using System.Resources;
using System.Windows.Forms;
namespace AlnoLio
{
    public class TabPageChangeEventArgs : EventArgs
    {
        public TabPage CurrentTab
        {
            get { return _Selected; }
        }
        public TabPage NextTab
        {
            get { return _PreSelected; }
        }
        private TabPage _Selected = null;
        private TabPage _PreSelected = null;
        public bool Cancel = false;

        public TabPageChangeEventArgs(TabPage CurrentTab, TabPage NextTab)
        {
            _Selected = CurrentTab;
            _PreSelected = NextTab;
        }
    }
}
