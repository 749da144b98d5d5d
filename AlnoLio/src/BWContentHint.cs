using System.Drawing;

namespace AlnoLio
{
	// Look of the hint text shown in an empty field.
	public static class BWContentHint
	{
		public static Brush BRUSH_FORE = SystemBrushes.GrayText;
		public static StringFormat ALIGNMENT = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap };
	}
}
