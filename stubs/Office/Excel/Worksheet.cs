// Stand-in for Microsoft.Office.Interop.Excel: a worksheet's cells (value, formula, number format,
// colours) held in memory and reached through A1-style ranges.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
   public class Worksheet
   {
      internal readonly Dictionary<(int col, int row), Cell> _cells = new Dictionary<(int, int), Cell>();

      public string Name { get; set; }

      public Range get_Range(object Cell1, object Cell2)
      {
         var a = Pos((string)Cell1);
         var b = Cell2 == null || Cell2 is System.Reflection.Missing ? a : Pos((string)Cell2);
         var cells = new List<Cell>();
         for (var c = Math.Min(a.col, b.col); c <= Math.Max(a.col, b.col); c++)
            for (var r = Math.Min(a.row, b.row); r <= Math.Max(a.row, b.row); r++)
            {
               if (!_cells.TryGetValue((c, r), out var cell)) _cells[(c, r)] = cell = new Cell();
               cells.Add(cell);
            }
         return new Range(cells);
      }

      // "AB5" gives column 28, row 5.
      private static (int col, int row) Pos(string a1)
      {
         var m = Regex.Match(a1.Replace("$", ""), @"^([A-Za-z]+)(\d+)$");
         if (!m.Success) throw new ArgumentException("Bad cell reference " + a1);
         return (m.Groups[1].Value.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1), int.Parse(m.Groups[2].Value));
      }
   }

   internal class Cell
   {
      public object Value, Formula, NumberFormat, FontColor, InteriorColor;
   }

   public class Range
   {
      private readonly List<Cell> _cells;
      internal Range(List<Cell> cells) { _cells = cells; }

      private object Get(Func<Cell, object> f) => f(_cells[0]);
      private void Set(Action<Cell> f) => _cells.ForEach(f);

      public object Value { get => Get(c => c.Value); set => Set(c => { c.Value = value; c.Formula = null; }); }
      public object Formula { get => Get(c => c.Formula ?? c.Value); set => Set(c => c.Formula = value); }
      public object NumberFormat { get => Get(c => c.NumberFormat); set => Set(c => c.NumberFormat = value); }
      public Font Font => new Font(this);
      public Interior Interior => new Interior(this);

      internal object FontColor { get => Get(c => c.FontColor); set => Set(c => c.FontColor = value); }
      internal object InteriorColor { get => Get(c => c.InteriorColor); set => Set(c => c.InteriorColor = value); }
   }

   public class Font
   {
      private readonly Range _r;
      internal Font(Range r) { _r = r; }
      public object Color { get => _r.FontColor; set => _r.FontColor = value; }
   }

   public class Interior
   {
      private readonly Range _r;
      internal Interior(Range r) { _r = r; }
      public object Color { get => _r.InteriorColor; set => _r.InteriorColor = value; }
   }
}
