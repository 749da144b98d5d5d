/*
 * Runs an application-wide message filter that passes chosen window messages from one control tree
 * to a callback. The constructor registers it with Application at once, but it matches nothing
 * until start sets a root control, and stop clears the root again. A message is handled when its
 * number is in the list, or the list is empty, and its window is the root or a descendant. The
 * callback's result then decides whether it is consumed, and with no callback it always is.
 */
#region Using directives


using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

#endregion

namespace AlnoLio
{
    public class FilterBase : IMessageFilter
    {
        #region Public delegate declaration

        public delegate bool FilterCallback(ref Message m);

        #endregion

        #region Private variable declaration

        private Control _rootCtrl;
        private FilterCallback _callBack;
        private bool _active;
        private string _name;
        private int[] _msgs;

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Omitting msgs, or passing an empty list, matches every message.
        /// </summary>
        public FilterBase(string name, FilterCallback cb, params int[] msgs)
        {
            _rootCtrl = null;
            _msgs = msgs;
            _name = name;
            _callBack = cb;

            startFilter();
        }

        #endregion

        #region Private Methods

        protected void startFilter()
        {
            if (!_active)
            {
                _active = true;
                Application.AddMessageFilter(this);
            }
        }

        protected void stopFilter()
        {
            if (_active)
            {
                _active = false;
                Application.RemoveMessageFilter(this);
            }
        }

        #endregion

        #region IMessageFilter members

        private bool isFilteredMsg(int msg)
        {
            if (_msgs == null || _msgs.Length == 0)
                return true;

            foreach (var m in _msgs)
            {
                if (m == msg)
                    return true;
            }
            return false;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (_rootCtrl == null)
                return false;

            if (isFilteredMsg(m.Msg))
            {
                // FromHandle yields null for windows with no managed Control, and isRootChild
                // rejects them.
                Control c = Control.FromHandle(m.HWnd);
                if (isRootChild(c))
                {
                    if (_callBack != null)
                        return _callBack(ref m);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Public and Protected Methods

        private bool isRootChild(Control c)
        {
            if (c == null)
                return false;

            // Walks up the Parent chain, so the root itself also counts.
            for (Control p = c; p != null; p = p.Parent)
            {
                if (p == _rootCtrl)
                    return true;
            }
            return false;
        }

        public void start(Control c)
        {
            _rootCtrl = c;
        }

        /// <summary>
        /// The argument is not consulted; whatever root is set gets cleared.
        /// </summary>
        public void stop(Control c)
        {
            _rootCtrl = null;
        }

        ~FilterBase()
        {
            stopFilter();
        }

        #endregion
    }
}
