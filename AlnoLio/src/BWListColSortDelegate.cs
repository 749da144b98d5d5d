/*
 * Compares two list view items for a column index and returns an int.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public delegate int BWListColSortDelegate(int col, ListViewItem l1, ListViewItem l2);
}
