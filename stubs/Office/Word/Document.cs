// Stand-in for Microsoft.Office.Interop.Word: documents held in memory (text with fields, built-in
// and custom properties) and saved to the files named in the stand-in's own XML format:
// <document><property kind="builtin|custom" name="Title">..</property><body>text<field code=" MERGEFIELD Name ">result</field></body></document>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
   public class Documents
   {
      private readonly _Application _app;
      internal Documents(_Application app) { _app = app; }

      public int Count => _app._docs.Count;

      public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
         ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
         ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
         ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
      {
         var doc = new Document(_app);
         doc.Load(Path.GetFullPath((string)FileName));
         return doc;
      }
   }

   public class _Document
   {
      private static int _lastId;
      internal readonly List<object> _parts = new List<object>(); // string or Field
      internal string _fullName;
      protected _Application _app;

      public _Application Application => _app;
      public int DocID { get; } = ++_lastId;
      public bool Saved { get; set; } = true;
      public string Path => _fullName == null ? "" : System.IO.Path.GetDirectoryName(_fullName);
      public object BuiltInDocumentProperties { get; } = new DocumentProperties(true);
      public object CustomDocumentProperties { get; } = new DocumentProperties(false);
      public Fields Fields => new Fields(this);
      public MailMerge MailMerge { get; }
      internal Window Window { get; } = new Window();

      internal _Document(_Application app)
      {
         _app = app;
         MailMerge = new MailMerge((Document)this);
         Props(true).Set("TimeCreated", DateTime.Now);
         app._docs.Add((Document)this);
         app._active = (Document)this;
      }

      internal DocumentProperties Props(bool builtIn) => (DocumentProperties)(builtIn ? BuiltInDocumentProperties : CustomDocumentProperties);

      internal string Text => string.Concat(_parts.Select(p => p as string ?? ((Field)p).Result.Text));

      public void Activate() => _app._active = (Document)this;

      public void Save()
      {
         if (!_app.BeforeSave((Document)this, false)) Write(_fullName);
      }

      public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
         ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
         ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
         ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
      {
         if (!_app.BeforeSave((Document)this, false)) Write(System.IO.Path.GetFullPath((string)FileName));
      }

      public void SaveAs2(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
         ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
         ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
         ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks,
         ref object CompatibilityMode)
      {
         SaveAs(ref FileName, ref FileFormat, ref LockComments, ref Password, ref AddToRecentFiles, ref WritePassword,
            ref ReadOnlyRecommended, ref EmbedTrueTypeFonts, ref SaveNativePictureFormat, ref SaveFormsData,
            ref SaveAsAOCELetter, ref Encoding, ref InsertLineBreaks, ref AllowSubstitutions, ref LineEnding, ref AddBiDiMarks);
      }

      public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
      {
         if (_app.BeforeClose((Document)this)) return;
         if (SaveChanges is bool save && save && !Saved) Save();
         _app._docs.Remove((Document)this);
         if (_app._active == this) _app._active = _app._docs.LastOrDefault();
      }

      private void Write(string fullName)
      {
         if (fullName == null) throw new IOException("The document has no file name yet.");
         Props(true).Set("TimeLastSaved", DateTime.Now);
         var x = new XmlDocument();
         var root = x.AppendChild(x.CreateElement("document"));
         foreach (bool builtIn in new[] { true, false })
            foreach (DocumentProperty p in Props(builtIn))
            {
               var e = (XmlElement)root.AppendChild(x.CreateElement("property"));
               e.SetAttribute("kind", builtIn ? "builtin" : "custom");
               e.SetAttribute("name", p.Name);
               e.InnerText = p.Value is DateTime d ? d.ToString("s") : p.Value?.ToString() ?? "";
            }
         var body = root.AppendChild(x.CreateElement("body"));
         foreach (var part in _parts)
            if (part is Field f)
            {
               var e = (XmlElement)body.AppendChild(x.CreateElement("field"));
               e.SetAttribute("code", f.Code.Text);
               e.InnerText = f.Result.Text;
            }
            else body.AppendChild(x.CreateTextNode((string)part));
         x.Save(fullName);
         _fullName = fullName;
         Window.Caption = System.IO.Path.GetFileName(fullName);
         Saved = true;
      }

      // An empty file opens as a blank document.
      internal void Load(string fullName)
      {
         _fullName = fullName;
         Window.Caption = System.IO.Path.GetFileName(fullName);
         if (new FileInfo(fullName).Length == 0) return;
         var x = new XmlDocument { PreserveWhitespace = true };
         x.Load(fullName);
         foreach (XmlElement e in x.DocumentElement.SelectNodes("property"))
            Props(e.GetAttribute("kind") == "builtin").Set(e.GetAttribute("name"), e.InnerText);
         foreach (XmlNode n in x.DocumentElement.SelectSingleNode("body")?.ChildNodes ?? (IEnumerable)new XmlNode[0])
            _parts.Add(n is XmlElement e ? new Field(this, e.GetAttribute("code"), e.InnerText) : (object)n.Value);
      }
   }

   public class Document : _Document
   {
      internal Document(_Application app) : base(app) { }
   }

   public class Fields : IEnumerable
   {
      private readonly _Document _doc;
      internal Fields(_Document doc) { _doc = doc; }

      private List<Field> All => _doc._parts.OfType<Field>().ToList();
      public int Count => All.Count;
      public Field this[int index] => All[index - 1];
      public IEnumerator GetEnumerator() => All.GetEnumerator();

      // Merge fields show their name while no data is merged.
      public void Update()
      {
         foreach (var f in All)
            if (f.Type == WdFieldType.wdFieldMergeField) f.Result.Text = "«" + f.Name + "»";
      }
   }

   public class Field
   {
      private readonly _Document _doc;
      internal Field(_Document doc, string code, string result)
      {
         _doc = doc;
         Code = new Range { Text = code };
         Result = new Range { Text = result };
      }

      public Range Code { get; }
      public Range Result { get; }
      private string[] Words => (Code.Text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      public WdFieldType Type => Words.Length > 0 && Words[0].Equals("MERGEFIELD", StringComparison.OrdinalIgnoreCase)
         ? WdFieldType.wdFieldMergeField : WdFieldType.wdFieldEmpty;
      internal string Name => Words.Length > 1 ? Words[1].Trim('"') : "";

      // The field becomes its result text.
      public void Unlink()
      {
         var i = _doc._parts.IndexOf(this);
         if (i >= 0) _doc._parts[i] = Result.Text ?? "";
      }
   }

   public class Range
   {
      public string Text { get; set; }
   }
}
