using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The grid element, shown by a BWDataGridCtrl: its content is &lt;cols&gt;&lt;col&gt;title&lt;/col&gt;...&lt;/cols&gt;
	/// &lt;rows&gt;&lt;row&gt;&lt;cells&gt;&lt;cell&gt;value&lt;/cell&gt;...&lt;/cells&gt;&lt;/row&gt;...&lt;/rows&gt; (CBWDataGrid); a column with
	/// items="a#b#c" is a combo box column, whose changed selection the grid validates.
	/// </summary>
	public class BWDataGrid : BWCtrl
	{
		public override Type getCtrlType(ClientMode mode) { return typeof(BWDataGridCtrl); }

		public override void setRawContent(XmlNode nCont)
		{
			DataGridView v = _ctrl as DataGridView;
			XmlNode cols = XMLUtils.selectNode(nCont, CBWDataGrid.COLUMNS);
			if (cols != null)
			{
				v.Columns.Clear();
				foreach (XmlNode c in XMLUtils.selectNodes(cols, CBWDataGrid.COLUMN))
				{
					string items = XMLUtils.getAttrVal(c, "items", null);
					DataGridViewColumn col = items != null ? (DataGridViewColumn)new DataGridViewComboBoxColumn() : new DataGridViewTextBoxColumn();
					if (items != null) ((DataGridViewComboBoxColumn)col).Items.AddRange(items.Split('#'));
					col.Name = XMLUtils.getAttrVal(c, "id", c.InnerText.Trim());
					col.HeaderText = c.InnerText.Trim();
					v.Columns.Add(col);
				}
			}
			XmlNode rows = XMLUtils.selectNode(nCont, CBWDataGrid.ROWS);
			if (rows != null)
			{
				v.Rows.Clear();
				foreach (XmlNode r in XMLUtils.selectNodes(rows, CBWDataGrid.ROW))
				{
					List<object> vals = new List<object>();
					foreach (XmlNode c in XMLUtils.selectNodes(r, CBWDataGrid.CELLS, CBWDataGrid.CELL)) vals.Add(c.InnerText.Trim());
					v.Rows.Add(vals.ToArray());
				}
			}
		}

		/// <summary>
		/// Commits the pending edit, so the cell holds the chosen item, and sends the validate
		/// event for the cell at p (X the column, Y the row).
		/// </summary>
		public void handleValidate(Point p)
		{
			DataGridView v = _ctrl as DataGridView;
			if (v != null) v.CommitEdit(DataGridViewDataErrorContexts.Commit);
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
