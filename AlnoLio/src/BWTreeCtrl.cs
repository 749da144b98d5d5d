/*
 * A TreeView with an internal _prgSel flag and a settable HandleDragDrop flag.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWTreeCtrl : TreeView
	{
		internal bool _prgSel;

		public bool HandleDragDrop { get; set; }
	}
}
