/*
 * Masked text box that marks Enter (carriage return) key presses as handled, so base key-press
 * processing never sees them; every other key passes through unchanged.
 */
using System.Windows.Forms;

namespace AlnoLio {
    public class BWMaskEntryCtrl : MaskedTextBox {

        protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar == '\r')
                e.Handled = true;
            else
                base.OnKeyPress(e);
        }

        protected override void Dispose(bool disposing) {
            this.Events.Dispose();
            base.Dispose(disposing);
        }
    }
}
