// Example for PrineLia on NordeLor, the office host's part: creates a document from a template by
// mail merge of user variables, exports a selection result into a workbook, prints the properties.
// Word and Excel are the stand-ins of stubs/Office.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using NordeLor;
using PrineLia;

static class Program
{
   static Stream Xml(string xml) => new MemoryStream(Encoding.GetEncoding("iso-8859-1").GetBytes(xml));

   static int Main(string[] args)
   {
      if (args.Length < 1)
      {
         Console.WriteLine("usage: PrineLiaExample <template or document file> [name=value ...]");
         return 1;
      }
      var work = Path.Combine(Path.GetTempPath(), "PrineLiaExample");
      // Word's install key, as its installer writes it, in a Mono registry kept in the work folder.
      if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
         Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(work, "registry"));
      Registry.LocalMachine.CreateSubKey((IntPtr.Size == 8 ? @"Software\Wow6432Node" : "Software") + @"\Microsoft\Office\16.0\Word\InstallRoot")
         .SetValue("Path", @"C:\Program Files\Microsoft Office\root\Office16\");
      Directory.CreateDirectory(work);
      Office.LogDir = work;
      Office.TempDir = Path.Combine(work, "tmp");

      var info = new MSOOfficeInfo();
      Console.WriteLine("Office: " + info.GetName() + " " + info.GetVersion() + ", installed: " + info.IsInstalled());

      // Template and document info come from the server as NordeLor XML.
      var vars = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).Select(kv => new UserVariable(kv[0], kv.Length > 1 ? kv[1] : "")).ToArray();
      var templ = TemplateInfo.GetTemplateInfo(Xml(new TemplateInfo { Title = Path.GetFileNameWithoutExtension(args[0]),
         DocumentType = OfficeInfo.DOCTYPE_MSO_WORD, Binary = File.ReadAllBytes(args[0]) }.GetXmlString()));
      var doc = DocumentInfo.GetDocumentInfo(Xml(new DocumentInfo { Title = templ.Title + " Serienbrief",
         Author = "PrineLiaExample", Description = "Serienbrief", Keywords = "Beispiel", DocumentType = OfficeInfo.DOCTYPE_MSO_WORD,
         UserVariables = vars }.GetXmlString()));
      var word = info.GetApplication(doc.DocumentType).CreateDocument(doc, templ);
      Console.WriteLine("Document: " + word.FilePath);
      var saved = new XmlDocument();
      saved.Load(word.FilePath);
      Console.WriteLine("Text: " + saved.SelectSingleNode("/document/body").InnerText);
      var props = new MSODocumentInfo(word.FilePath);
      Console.WriteLine("Properties: title '" + props.Title + "', author '" + props.Author + "', description '" + props.Description +
         "', keywords '" + props.Keywords + "', created " + props.CreationDate.ToString("s"));

      // A selection result (here: the user variables as a table) exported into a workbook.
      var table = new XMLTable(new MetaDescr(new QueryDescr("user variables"), new[] {
            new ColumnDescr("Name", (int)ColumnType.STRING, 0, 0), new ColumnDescr("Wert", (int)ColumnType.STRING, 0, 0) }),
         new ContentDescr(vars.Select(v => new RowDescr(new[] { new ValueDescr(v.GetName()), new ValueDescr(v.GetValue()) })).ToArray()));
      table.SetSearchID(1);
      info.PrepareSelResult(XMLTable.GetXMLTable(Xml(table.GetXmlString())));
      var xls = DocumentInfo.GetDocumentInfo(Xml(new DocumentInfo { Title = "Variablen", DocumentType = OfficeInfo.DOCTYPE_MSO_EXCEL,
         SSheets = new[] { new SSheet { Name = "Variablen", TitleMode = SSheet.TITLEMODE_FIXED,
            SelResults = new[] { new SelResult { SRID = 1, MaxNo = 1, SRSize = vars.Length } } } } }.GetXmlString()));
      Console.WriteLine("Export: " + xls.GetXmlString());
      var sheet = (Worksheet)((Workbook)info.GetApplication(xls.DocumentType).CreateDocument(xls).GetNativeObject()).Worksheets[1];
      Console.WriteLine("Sheet '" + sheet.Name + "':");
      for (var row = 1; row <= vars.Length + 1; row++)
         Console.WriteLine("  " + string.Join(" | ", new[] { "A", "B" }.Select(c => sheet.get_Range(c + row, c + row).Value)));
      return 0;
   }
}
