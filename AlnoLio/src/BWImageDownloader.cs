/*
 * Holds a URL paired with the image-ready callback to run for it, and the element names used for a
 * data grid's columns, rows and cells.
 */
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace AlnoLio {
	internal class UIMapEntry {
		internal ImgAsyncReadyDelegate _del;
		internal string _url;
		internal UIMapEntry(string u, ImgAsyncReadyDelegate d) {
			_del = d;
			_url = u;
		}
	}

	internal class CBWDataGrid
	{
		public const string COLUMNS = "cols";
		public const string COLUMN = "col";
		public const string ROWS = "rows";
		public const string ROW = "row";
		public const string CELLS = "cells";
		public const string CELL = "cell";
	}
}
