/*
 * Choice-list constants: the list key and an item size from configuration, falling back to 100.
 */
using System.Windows.Forms;

namespace AlnoLio {
    internal static class CBWChoice {
        internal const string BWC_LIST = "choicelist";
        internal static int DEFER_ITEM_SIZE = BWSubsys.Default.getValue(100, "wdginit", "choice", "maxsync");
    }
}
