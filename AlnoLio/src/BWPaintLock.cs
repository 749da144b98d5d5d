/*
 * Suspends and restores a window's painting with Win32 messages behind a nesting counter. Only the
 * outermost disableRedraw sends WM_SETREDRAW off and saves the event mask. Only the call to
 * enableRedraw that brings the count back to zero redraws and restores the mask, so calls must
 * pair. Default shares one counter across all controls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace AlnoLio
{
    public class BWPaintLock
    {
        #region Constants

        private const Int32 EM_SETEVENTMASK = 0x0439;

        private const Int32 WM_SETREDRAW = 0x000B;

        #endregion

        #region Operating system functions

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern Int32 SendMessage(HandleRef hWnd, Int32 msg, Int32 wParam, Int32 lParam);

        #endregion

        private Int32 updating;

        private Int32 oldEventMask;

        public static BWPaintLock Default = new BWPaintLock();

        public void disableRedraw(Control c)
        {
            updating++;

            if (updating > 1)
                return;
            // Setting the mask to 0 returns the previous mask, which enableRedraw hands back.
            oldEventMask = SendMessage(new HandleRef(c, c.Handle), EM_SETEVENTMASK, 0, 0);

            SendMessage(new HandleRef(c, c.Handle), WM_SETREDRAW, 0, 0);
        }

        public void enableRedraw(Control c)
        {
            updating--;

            if (updating > 0)
                return;

            SendMessage(new HandleRef(c, c.Handle), WM_SETREDRAW, 1, 0);

            SendMessage(new HandleRef(c, c.Handle), EM_SETEVENTMASK, 0, oldEventMask);

        }
    }
}
