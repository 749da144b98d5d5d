using System;
using System.Drawing;

namespace AlnoLio
{
	public class BWDataGrid : BWCtrl
	{
		public void handleValidate(Point p) { throw new NotImplementedException(); }
	}
}
