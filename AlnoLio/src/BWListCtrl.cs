using System;
using System.Windows.Forms;
using System.Drawing;


namespace AlnoLio
{

  /// <summary>
  /// Designer is referenced by type name string, so renaming the design assembly or class breaks
  /// design-time support without a compile error.
  /// </summary>
  [System.ComponentModel.Designer("AlnoLio.Design.BWCtrlDesigner, AlnoLio.Design")]
  class BWListCtrl : ListView
  {
    /// <summary>
    /// A zero default size means the control shows nothing until a layout or explicit size is
    /// applied.
    /// </summary>
    protected override Size DefaultSize { get { return new Size(0, 0); } }

      public BWListCtrl() {
      // Double buffering is opted into globally through BWSubsys, so every list in the process
      // follows the same setting.
      if (BWSubsys.DOUBLE_BUFFERED) {
        // Activate double buffering
        this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        this.DoubleBuffered = true;
      }

			// set default font
			this.Font = DEF_FONT;
  	}

		protected override void WndProc(ref Message m) {
			// preProcessMsg returning true consumes the message and the base ListView never sees
			// it.
			if (!BWCtrl.preProcessMsg(this, ref m))
				base.WndProc(ref m);
		}

		/// <summary>
		/// A disabled item (BWList.cmd_setItemsEnabled) takes no check of the user's; changes the
		/// server makes run in the event filter and pass.
		/// </summary>
		protected override void OnItemCheck(ItemCheckEventArgs e) {
			if (isRefused(Items[e.Index])) e.NewValue = e.CurrentValue;
			else base.OnItemCheck(e);
		}

		/// <summary>
		/// Mono changes the check even so: it is put back in the filter, and no event is sent.
		/// </summary>
		protected override void OnItemChecked(ItemCheckedEventArgs e) {
			if (isRefused(e.Item)) BWSysEvtFilter.filter(true, (BWCtrl)Tag, delegate() { e.Item.Checked = !e.Item.Checked; }, "*");
			else base.OnItemChecked(e);
		}

		protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e) {
			if (e.IsSelected && isRefused(e.Item)) BWSysEvtFilter.filter(true, (BWCtrl)Tag, delegate() { e.Item.Selected = false; }, "*");
			else base.OnItemSelectionChanged(e);
		}

		bool isRefused(ListViewItem lvi) { return lvi.Tag != null && Tag is BWCtrl && !((BWCtrl)Tag)._inEvtFilter; }

		protected override void Dispose(bool disposing) {
			// Events is disposed before the base call, so handlers are detached before the control
			// itself is torn down.
			Events.Dispose();
			base.Dispose(disposing);
		}
			
		/// <summary>
		/// Shared by every instance; one font object is created once per type, not per control.
		/// </summary>
		private static Font DEF_FONT = BWFontFactory.get(Control.DefaultFont);
  }

	/// <summary>
	/// This class is an implementation of the 'IComparer' interface.
	/// </summary>
	public class ListViewColumnSorter : System.Collections.IComparer {
		/// <summary>
		/// Specifies the column to be sorted
		/// </summary>
		private int ColumnToSort;

		/// <summary>
		/// Specifies the order in which to sort (i.e. 'Ascending').
		/// </summary>
		private SortOrder OrderOfSort;

		/// <summary>
		/// Case ignores comparisons
		/// </summary>
		private System.Collections.CaseInsensitiveComparer ObjectCompare;

		/// <summary>
		/// Class constructor.  Initializes various elements
		/// </summary>
		public ListViewColumnSorter() {
			// Initialize the column to '0'
			ColumnToSort = 0;

			// Initialize the sort order to 'none'
			OrderOfSort = SortOrder.None;

			// Initialize the CaseInsensitiveComparer object
			ObjectCompare = new System.Collections.CaseInsensitiveComparer();
		}

		/// <summary>
		/// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
		/// </summary>
		/// <param name="x">First object to be compared</param>
		/// <param name="y">Second object to be compared</param>
		/// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
		public int Compare(Object x, Object y) {
			// Every item must have a sub-item at SortColumn, otherwise the SubItems indexer throws
			// during the sort.
			int compareResult;
			ListViewItem listviewX, listviewY;

			// Cast the objects to be compared to ListViewItem objects
			listviewX = (ListViewItem)x;
			// The casts throw if anything other than a ListViewItem is compared.
			listviewY = (ListViewItem)y;

			// Compare the two items
			compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

			// Calculate correct return value based on object comparison
			if (OrderOfSort == SortOrder.Ascending) {
				// Ascending sort is selected, return normal result of compare operation
				return compareResult;
			} else if (OrderOfSort == SortOrder.Descending) {
				// Descending sort is selected, return negative result of compare operation
				return (-compareResult);
			} else {
				// Return '0' to indicate they are equal
				return 0;
			}
		}

		/// <summary>
		/// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
		/// </summary>
		public int SortColumn {
			set {
				// No range check here; a column past the sub-item count fails only later, inside
				// Compare.
				ColumnToSort = value;
			}
			get {
				return ColumnToSort;
			}
		}

		/// <summary>
		/// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
		/// </summary>
		public System.Windows.Forms.SortOrder Order {
			set {
				// With SortOrder.None every pair compares equal, so the list is left in whatever
				// order the sort algorithm leaves it.
				OrderOfSort = value;
			}
			get {
				return OrderOfSort;
			}
		}

	}
}
