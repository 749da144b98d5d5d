using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The grid element, shown by a BWDataGridCtrl. Here only what the grid control asks of it:
	/// the validation of a cell whose combo box selection changed while it was edited.
	/// </summary>
	public class BWDataGrid : BWCtrl
	{
		/// <summary>
		/// Commits the pending edit, so the cell holds the chosen item, and sends the validate
		/// event for the cell at p (X the column, Y the row).
		/// </summary>
		public void handleValidate(Point p)
		{
			DataGridView v = _ctrl as DataGridView;
			if (v != null && v.IsCurrentCellDirty) v.CommitEdit(DataGridViewDataErrorContexts.Commit);
			BWEvent evt = getEventByName(BWEvent.VALIDATE);
			if (evt != null) processEvent(evt, p);
		}

		/// <summary>
		/// A validation names its cell by @col and @row and gives its @value.
		/// </summary>
		public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
		{
			DataGridView v = _ctrl as DataGridView;
			if (arg is Point && v != null)
			{
				Point p = (Point)arg;
				resolveEventParam(args, "@col", p.X);
				resolveEventParam(args, "@row", p.Y);
				resolveEventParam(args, "@value", Convert.ToString(v[p.X, p.Y].Value));
			}
			return base.getEventParams(ctrl, evt, arg, args);
		}
	}
}
