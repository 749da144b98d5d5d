/*
 * Picture box that accepts drag-and-drop and centers its image unscaled.
 */
using System.Windows.Forms;

namespace AlnoLio {
    class BWDropTargetCtrl : PictureBox {
        public BWDropTargetCtrl() {
            AllowDrop = true;
            SizeMode = PictureBoxSizeMode.CenterImage;
        }
    }
}
