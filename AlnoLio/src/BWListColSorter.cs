/*
 * Diese Klasse bietet eine flexible Möglichkeit einen ListView zu sortieren.
 * 
 * Sie kann zusammen mit einem BWListColSortDelegate verwendet werden.
 * 
 * Ohne Delegate ist wichtig, dass der ListView Objekte mit SubItemText vom Typ string enthält.
 * 
 * Die Sort-Order kann folgende Werte haben: SortOrder.Descending, SortOrder.Ascending, SortOrder.None.
 * 
 * Es soll zu jedem ListView ein Objekt der Klasse BWListColSorter erzeugt werden.
 * In diesem Konstruktor wird der Komparator an das ListView gebunden.
 * Beispiel:
 * BWListColSorter bwlcs = new BWListColSorter(lv, true, null);
 ************************************************************************/

using System;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;


namespace AlnoLio
{
    /// <summary>
    /// Comparer that binds itself to one ListView and sorts by a column's text or by the supplied
    /// delegate, optionally marking the sorted column's header with an arrow.
    /// </summary>
    public class BWListColSorter : IComparer
    {
        /// <summary>
        /// Win32 message codes: LVM_GETHEADER fetches the list view's header control, and
        /// HDM_GETITEM and HDM_SETITEM read and write one header item.
        /// </summary>
        public const int LVM_FIRST = 0x1000;
        public const int LVM_GETHEADER = LVM_FIRST + 31;

        public const int HDM_FIRST = 0x1200;
        public const int HDM_GETITEM = HDM_FIRST + 11;
        public const int HDM_SETITEM = HDM_FIRST + 12;
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref HDITEM lParam);

        private int ColumnToSort;
        private SortOrder OrderOfSort;
        private CaseInsensitiveComparer ObjectCompare;
        private ListView _view;
        private BWListColSortDelegate _dd;
        private bool _showArrows = true;

        public BWListColSorter(ListView view, bool showArrows, BWListColSortDelegate dd)
        {
            ColumnToSort = 0;
            OrderOfSort = SortOrder.None;
            ObjectCompare = new CaseInsensitiveComparer();

            _view = view;
            _showArrows = showArrows;
            // The list view keeps this object as its item sorter, so the view calls Compare
            // whenever it sorts.
            _view.ListViewItemSorter = this;
            _dd = dd;
        }

        public int Compare(object x, object y)
        {
            ListViewItem l1 = (ListViewItem)x;
            ListViewItem l2 = (ListViewItem)y;
            // Without a delegate, the column's subitem text is compared ignoring case; with one,
            // the delegate receives the column index and both items.
            int result = _dd == null ? (ObjectCompare.Compare(l1.SubItems[ColumnToSort].Text, l2.SubItems[ColumnToSort].Text)) : _dd(ColumnToSort, l1, l2);           

            if (OrderOfSort == SortOrder.Ascending)
                return result;
            else if (OrderOfSort == SortOrder.Descending)
                return -result;
            // With SortOrder.None every pair compares equal, so no order is imposed.
            return 0;
        }

        public int SortColumn
        {
            set
            {
                // Changing the column does not redraw the header arrows; set Order afterwards so
                // setSortIcon sees the new column.
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        public SortOrder Order
        {
            set
            {
                OrderOfSort = value;
                if (_showArrows) setSortIcon();
            }
            get
            {
                return OrderOfSort;
            }
        }

        private void setSortIcon()
        {
            IntPtr header = SendMessage(_view.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            for (int i = 0; i <= _view.Columns.Count - 1; i++)
            {
                IntPtr index = new IntPtr(i);
                // Only the format field is requested, so the read and write below touch just that
                // field and keep each column's other format bits, such as alignment.
                HDITEM item = new HDITEM() { mask = HDMask.Format };

                SendMessage(header, HDM_GETITEM, index, ref item);

                // The sorted column gets exactly one of the two arrow flags; every other column,
                // and all columns when the order is None, loses both.
                if (OrderOfSort != SortOrder.None && i == ColumnToSort)
                    switch (OrderOfSort)
                    {
                        case (SortOrder.Ascending):
                            item.fmt &= ~HDFormat.SortDown;
                            item.fmt |= HDFormat.SortUp;
                            break;

                        case (SortOrder.Descending):
                            item.fmt &= ~HDFormat.SortUp;
                            item.fmt |= HDFormat.SortDown;
                            break;
                    }

                 else
                    item.fmt &= ~(HDFormat.SortDown | HDFormat.SortUp);

                SendMessage(header, HDM_SETITEM, index, ref item);
            }
        }
    }
}
