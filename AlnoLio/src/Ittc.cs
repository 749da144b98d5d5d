using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace AlnoLio {
    internal class Ittc : System.Windows.Forms.Control {
        internal Ittc() {
            // A transparent background is only set up in glass mode. Otherwise the control keeps
            // its default opaque back color.
            if (BWExtTabStrip.GlassMode) {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                BackColor = Color.Transparent;
            }
        }
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.Style &= ~0x04000000; // Turn off WS_CLIPSIBLINGS
                cp.Style &= ~0x02000000; // Turn off WS_CLIPCHILDREN
                return cp;
            }
        }

        protected override void WndProc(ref Message m) {
            // Answering WM_NCHITTEST with HTTRANSPARENT in glass mode sends mouse input to the
            // window underneath this control.
            if (BWExtTabStrip.GlassMode && m.Msg == Win32.WM_NCHITTEST) m.Result = new IntPtr(Win32.HTTRANSPARENT);
            else base.WndProc(ref m);
        }
    }
}
