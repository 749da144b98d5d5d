// Stand-in for Microsoft.Office.Interop.Excel: the Excel application with its workbooks, held in memory.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
   public class Application
   {
      private static int _lastHwnd = 0x1000;
      internal readonly List<Workbook> _books = new List<Workbook>();
      internal Workbook _active;

      public Workbooks Workbooks => new Workbooks(this);
      public bool Visible { get; set; }
      public int Hwnd { get; } = ++_lastHwnd;
      public Window ActiveWindow => _active?._window;
   }

   public class ApplicationClass : Application { }

   public class Window
   {
      public string Caption { get; set; }
   }

   public enum XlSheetType { xlWorksheet }

   public class Workbooks
   {
      private readonly Application _app;
      internal Workbooks(Application app) { _app = app; }

      public Workbook Add(object Template) => Register(new Workbook("Book" + (_app._books.Count + 1)), true);

      /// <summary>Reads the stand-in's own XML format: &lt;workbook&gt;&lt;property name=".."&gt;..&lt;/property&gt;&lt;sheet name=".."&gt;&lt;cell ref="A1"&gt;..&lt;/cell&gt;&lt;/sheet&gt;&lt;/workbook&gt;.</summary>
      public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
         object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
         object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
      {
         var wb = new Workbook(Path.GetFileName(Filename));
         var x = new XmlDocument();
         if (new FileInfo(Filename).Length > 0) x.Load(Filename);
         foreach (XmlElement p in x.SelectNodes("/workbook/property"))
            wb._props.Set(p.GetAttribute("name"), p.InnerText);
         foreach (XmlElement s in x.SelectNodes("/workbook/sheet"))
         {
            var ws = new Worksheet { Name = s.GetAttribute("name") };
            foreach (XmlElement c in s.SelectNodes("cell"))
               ws.get_Range(c.GetAttribute("ref"), c.GetAttribute("ref")).Value = c.InnerText;
            wb.Worksheets._sheets.Add(ws);
         }
         return Register(wb, wb.Worksheets.Count == 0);
      }

      private Workbook Register(Workbook wb, bool addSheet)
      {
         if (addSheet) wb.Worksheets._sheets.Add(new Worksheet { Name = "Sheet1" });
         _app._books.Add(wb);
         return _app._active = wb;
      }
   }

   public class _Workbook
   {
      internal readonly DocumentProperties _props = new DocumentProperties(true);
      internal readonly Window _window = new Window();

      internal _Workbook(string name) { Name = name; _window.Caption = name; }

      public string Name { get; }
      public object BuiltinDocumentProperties => _props;
      public Sheets Worksheets { get; } = new Sheets();
      public string Author { get => ((DocumentProperty)_props["Author"]).Value?.ToString(); set => _props.Set("Author", value); }
      public string Title { get => ((DocumentProperty)_props["Title"]).Value?.ToString(); set => _props.Set("Title", value); }
   }

   public class Workbook : _Workbook
   {
      internal Workbook(string name) : base(name) { }
   }

   public class Sheets
   {
      internal readonly List<Worksheet> _sheets = new List<Worksheet>();

      public int Count => _sheets.Count;

      /// <summary>By one-based number or by name.</summary>
      public object this[object index] => index is string name
         ? _sheets.FirstOrDefault(s => s.Name == name) ?? throw new KeyNotFoundException("No sheet " + name)
         : _sheets[System.Convert.ToInt32(index) - 1];

      public object Add(object Before, object After, object Count, object Type)
      {
         var ws = new Worksheet { Name = "Sheet" + (_sheets.Count + 1) };
         var i = After is Worksheet a ? _sheets.IndexOf(a) + 1 : Before is Worksheet b ? _sheets.IndexOf(b) : 0;
         _sheets.Insert(i, ws);
         return ws;
      }
   }
}
