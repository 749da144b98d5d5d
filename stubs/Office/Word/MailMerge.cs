// Stand-in for Microsoft.Office.Interop.Word: mail merge of a main document with a
// semicolon-separated, quoted text data source (header row, then one row per record).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace Microsoft.Office.Interop.Word
{
   public class MailMerge
   {
      private readonly Document _doc;
      internal MailMerge(Document doc) { _doc = doc; }

      public WdMailMergeMainDocType MainDocumentType { get; set; }
      public WdMailMergeDestination Destination { get; set; }
      public bool SuppressBlankLines { get; set; }
      public MailMergeDataSource DataSource { get; private set; }

      public void OpenDataSource(string Name, ref object Format, ref object ConfirmConversions, ref object ReadOnly,
         ref object LinkToSource, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
         ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Connection,
         ref object SQLStatement, ref object SQLStatement1, ref object OpenExclusive, ref object SubType)
      {
         var rows = new List<string[]>();
         using (var p = new TextFieldParser(Name, Encoding.UTF8) { TextFieldType = FieldType.Delimited, Delimiters = new[] { ";" } })
            while (!p.EndOfData) rows.Add(p.ReadFields());
         DataSource = new MailMergeDataSource { Header = rows[0], Records = rows.Skip(1).ToList(), LastRecord = rows.Count - 1 };
      }

      // Each record gives one copy of the main document's text with the merge fields filled in; the
      // copies go, page by page, into a new active document. The stand-in has no printer.
      public void Execute(ref object Pause)
      {
         var ds = DataSource;
         var last = ds.LastRecord < ds.FirstRecord ? ds.Records.Count : System.Math.Min(ds.LastRecord, ds.Records.Count);
         var pages = new List<string>();
         for (var r = ds.FirstRecord; r <= last; r++)
         {
            var text = new StringBuilder();
            foreach (var part in _doc._parts)
               if (part is Field f && f.Type == WdFieldType.wdFieldMergeField)
               {
                  var col = System.Array.FindIndex(ds.Header, h => string.Equals(h, f.Name, System.StringComparison.OrdinalIgnoreCase));
                  text.Append(col < 0 ? "" : ds.Records[r - 1][col]);
               }
               else text.Append(part as string ?? ((Field)part).Result.Text);
            pages.Add(text.ToString());
         }
         if (Destination == WdMailMergeDestination.wdSendToNewDocument)
            new Document(_doc.Application)._parts.Add(string.Join("\f", pages));
      }
   }

   public class MailMergeDataSource
   {
      internal string[] Header;
      internal List<string[]> Records;
      public int FirstRecord { get; set; } = 1;
      public int LastRecord { get; set; }

      public void Close() => Records = new List<string[]>();
   }
}
