/*
 * Interface for a view that exposes its control and reads, sets and refreshes column widths by
 * index.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public interface ColumnViewIfc
	{
		Control getColView();
		int getColWidth(int idx);
		void setColWidth(int idx, int w);
		void updateColWidth(bool force);
	}
}
