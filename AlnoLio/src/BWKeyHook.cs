/*
 * Adds form-wide shortcut handling. Setting KeyPreview lets the form see each key before the
 * focused control does. The handler then walks the form's control tree depth first and offers the
 * key to every control tagged with a BWCtrl, using only its global keys. The walk stops at the
 * first match, which marks the key handled.
 */
using System.Windows.Forms;


namespace AlnoLio
{
    //see BWKeyCollection.cs
    public class BWKeyHook
    {
        public static void processAccels(Form f)
        {
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(f_KeyDown);
        }

        private static void f_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is Control)
                traverse((Control)sender, e);
        }


        private static void traverse(Control c, KeyEventArgs e)
        {
            // Once a key is handled, every remaining recursive call returns immediately, so later
            // controls never see it.
            if (!e.Handled)
            {
                if (c.Tag != null && c.Tag is BWCtrl)
                {
                    BWCtrl bc = (BWCtrl)c.Tag;
                    if (BWKeyCollection.process(bc, e))
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                }
                foreach (Control cc in c.Controls)
                    traverse(cc, e);
            }
        }

    }

}
