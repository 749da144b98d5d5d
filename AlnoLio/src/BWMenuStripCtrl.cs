/*
 * Turns a left-button release that this control saw no press for into a full click by first
 * passing a synthesised press to the base. The press flag is static, so all instances share it.
 */
using System.Windows.Forms;

namespace AlnoLio
{
    public class BWMenuStripCtrl : MenuStrip
    {
        static bool down = false;

        private const int WM_LBUTTONUP = 514;
        private const int WM_LBUTTONDOWN = 513;
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONUP && !down)
            {
                m.Msg = WM_LBUTTONDOWN;
                base.WndProc(ref m);
                m.Msg = WM_LBUTTONUP;
            }
            if(m.Msg == WM_LBUTTONDOWN) down = true;
            if(m.Msg == WM_LBUTTONUP) down = false;
            base.WndProc(ref m);
        }
    }
}
