/*
 * Handles a method spec by passing the control's _ctrl and the method name to the default help
 * manager.
 */
using System.Windows.Forms;

namespace AlnoLio
{
    /// <summary>
    /// bwhelp handler
    /// </summary>
    public class BWHelpProtocolHandler : BWProtocolHandler
    {
        #region BWProtocolHandler Members

        public bool process(BWCtrl c, BWMethod mth, params object[] args)
        {
            BWHelpManager.Default.showHelp(c._ctrl, mth.Name, false);
            // Always reports success; args are ignored.
            return true;
        }

        #endregion
    }
}
