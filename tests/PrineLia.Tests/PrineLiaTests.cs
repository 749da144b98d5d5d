using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using NordeLor;
using PrineLia;
using Xunit;

public class PrineLiaTests
{
   static readonly string Work = Path.Combine(Path.GetTempPath(), "PrineLia.Tests");
   static readonly MSOOfficeInfo Info;

   static PrineLiaTests()
   {
      if (Directory.Exists(Work))
         Directory.Delete(Work, true);
      // Word's install key, written as its installer does, in a Mono registry of our own.
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Work, "registry"));
      Registry.LocalMachine.CreateSubKey((IntPtr.Size == 8 ? @"Software\Wow6432Node" : "Software") + @"\Microsoft\Office\16.0\Word\InstallRoot")
         .SetValue("Path", @"C:\Program Files\Microsoft Office\root\Office16\");
      Directory.CreateDirectory(Work);
      Office.LogDir = Work;
      Office.TempDir = Path.Combine(Work, "tmp");
      Info = new MSOOfficeInfo();
   }

   static AppObject Create(DocumentInfo doc, TemplateInfo templ = null) =>
      Info.GetApplication(doc.DocumentType).CreateDocument(doc, templ);

   [Fact]
   public void CreatesDocumentFromTemplateByMailMergeOfUserVariables()
   {
      Assert.True(Info.IsInstalled());
      Assert.Equal("Microsoft Office 2016/19/21/365 16.0", Info.GetName() + " " + Info.GetVersion());
      var templ = new TemplateInfo { Title = "Brief", DocumentType = OfficeInfo.DOCTYPE_MSO_WORD, Binary = Encoding.UTF8.GetBytes(
         "<document><body>Sehr geehrte(r) <field code=' MERGEFIELD Name '/> aus <field code=' MERGEFIELD Vermittler.Ort '/>,<field code=' MERGEFIELD Fehlt '/>.</body></document>") };
      var doc = new DocumentInfo { Title = "Brief Anna", DocumentType = OfficeInfo.DOCTYPE_MSO_WORD,
         UserVariables = new[] { new UserVariable("Name", "Anna \"Ann\" Muster"), new UserVariable("Vermittler.Ort", "Köln") } };

      var obj = Create(doc, templ);

      var saved = new XmlDocument();
      saved.Load(obj.FilePath);
      Assert.Equal("Sehr geehrte(r) Anna \"Ann\" Muster aus Köln,.", saved.SelectSingleNode("/document/body").InnerText);
      Assert.False(File.Exists(obj.DS.URL));
   }

   [Fact]
   public void ExportsSelectionResultIntoWorkbookSheet()
   {
      ValueDescr[] Row(params string[] v) => v.Select(s => new ValueDescr(s)).ToArray();
      var table = new XMLTable(new MetaDescr(new QueryDescr("q"), new[] {
            new ColumnDescr("Name", (int)ColumnType.STRING, 0, 0), new ColumnDescr("Betrag", (int)ColumnType.CURRENCY, 10, 2),
            new ColumnDescr("Datum", (int)ColumnType.DATE, 0, 0) }),
         new ContentDescr(new[] { new RowDescr(Row("Anna", "1,234.50", "24.12.2019")), new RowDescr(Row("Bert", "7", "01.02.2020")) }));
      table.SetSearchID(77);
      Assert.True(Info.PrepareSelResult(table));
      var doc = new DocumentInfo { Title = "Export", Author = "Tester", DocumentType = OfficeInfo.DOCTYPE_MSO_EXCEL, SSheets = new[] {
         new SSheet { Name = "Kunden", TitleMode = SSheet.TITLEMODE_FIXED, SelResults = new[] { new SelResult { SRID = 77, MaxNo = 1, SRSize = 2 } } } } };

      var wb = (Workbook)Create(doc).GetNativeObject();

      var ws = (Worksheet)wb.Worksheets[1];
      Assert.Equal("Kunden Tester", ws.Name + " " + wb.Author);
      Assert.Equal(new object[] { "Name", "Anna", 1234.5, "=DATE(2019,12,24)", "Bert", 7.0 },
         new[] { "A1", "A2", "B2", "C2", "A3", "B3" }.Select(c => ws.get_Range(c, c).Formula));
      Assert.False(File.Exists(OfficeInfo.CreateSelFilename(77, 0)));
   }

   [Fact]
   public void WrittenPropertiesAreReadBackFromTheFile()
   {
      var doc = new DocumentInfo { Title = "Vertrag", Author = "A. Autor", Description = "Entwurf", Keywords = "k1", Theme = "Thema",
         DocumentType = OfficeInfo.DOCTYPE_MSO_WORD };

      var read = new MSODocumentInfo(Create(doc).FilePath);

      Assert.Equal(new[] { "Vertrag", "A. Autor", "Entwurf", "k1", "Thema" }, new[] { read.Title, read.Author, read.Description, read.Keywords, read.Theme });
   }

   [Fact]
   public void SaveInWordIsReportedToTheListenerAndCloseDisposes()
   {
      var obj = Create(new DocumentInfo { Title = "Notiz", DocID = "D1", DocumentType = OfficeInfo.DOCTYPE_MSO_WORD });
      var listener = new Listener();
      obj.AddDocEventListener(Info, listener);
      var word = (Microsoft.Office.Interop.Word.Document)obj.GetNativeObject();

      MSOAppInfo.SetBuiltInDocumentProperty(word, WdBuiltInProperty.wdPropertyTitle, "Notiz neu"); // the user retitles
      word.Save();                                                                                // and saves in Word

      Assert.Equal(new[] { "SaveDone", "OnDocumentBeforeSave" }, listener.Events.Select(e => e.EventName));
      Assert.Equal("Notiz neu", listener.Events[1].DocInfo.Title);
      Assert.NotEmpty(listener.Events[0].DocInfo.Binary);
      Assert.Equal("Notiz neu.docx", Path.GetFileName(listener.GetPath()));
      Assert.True(File.Exists(listener.GetPath()));
      object no = false, missing = Missing.Value;
      ((_Document)word).Close(ref no, ref missing, ref missing);
      Assert.True(SpinWait.SpinUntil(() => { lock (listener.Events) return listener.Events.Any(e => e.EventName == "OnUnload"); }, 5000));
      obj.RemoveDocEventListener(Info, listener);
      Assert.False(File.Exists(listener.GetPath()));
   }

   [Fact]
   public void TemplateInfoReadsTheFileWordHoldsAndClosesWhatItOpened()
   {
      var obj = Create(new DocumentInfo { Title = "Vorlage", Author = "A", Description = "Kommentar", Keywords = "k", Theme = "t",
         DocumentType = OfficeInfo.DOCTYPE_MSO_WORD });
      var copy = Path.Combine(Work, "Vorlage-Kopie.docx");
      File.Copy(obj.FilePath, copy, true);
      using (new FileStream(obj.FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))   // Word's handle on the open file
      {
         Assert.NotEmpty(new MSOTemplateInfo(obj.FilePath, obj.GetNativeObject()).Binary);
         Assert.NotEmpty(new MSODocumentInfo(obj.FilePath, obj.GetNativeObject()).Binary);
      }
      int open = MSOOfficeInfo.WordApp.Documents.Count;

      var templ = new MSOTemplateInfo(copy);

      Assert.Equal(open, MSOOfficeInfo.WordApp.Documents.Count);
      Assert.Equal("Kommentar", templ.Description);
      Assert.Equal(File.ReadAllBytes(copy), templ.Binary);
   }

   class Listener : DocEventListener
   {
      public readonly List<DocEvent> Events = new List<DocEvent>();
      string _path, _docID, _title;
      long _id;
      int _type, _special;
      bool _busy;
      public void Created(DocEvent e) { lock (Events) Events.Add(e); }
      public void Disposed(DocEvent e) { lock (Events) Events.Add(e); }
      public void Printed(DocEvent e) { lock (Events) Events.Add(e); }
      public void SaveDone(DocEvent e) { lock (Events) Events.Add(e); }
      public void Saved(DocEvent e) { lock (Events) Events.Add(e); }
      public void Unhandled(DocEvent e) { lock (Events) Events.Add(e); }
      public int GetOfficeType() => _type;
      public void SetOfficeType(int officeType) => _type = officeType;
      public string GetPath() => _path;
      public void SetPath(string path) => _path = path;
      public string GetDocID() => _docID;
      public void SetDocID(string docID) => _docID = docID;
      public long GetID() => _id;
      public void SetID(long id) => _id = id;
      public void SetTitle(string title) => _title = title;
      public string GetTitle() => _title;
      public int GetSpecialID() => _special;
      public void SetSpecialID(int specialID) => _special = specialID;
      public bool IsDisposed() => Events.Any(e => e.EventName == "OnUnload");
      public void SetBusy(bool busy) => _busy = busy;
      public bool IsBusy() => _busy;
   }
}
