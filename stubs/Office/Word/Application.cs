// Stand-in for Microsoft.Office.Interop.Word: the Word application, held in this process. Like Word
// it runs as a host process named WinWord (a copy of tail that ends with this process).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
   public delegate void DocumentBeforeSaveHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
   public delegate void DocumentBeforeCloseHandler(Document Doc, ref bool Cancel);

   public class _Application
   {
      internal readonly List<Document> _docs = new List<Document>();
      internal Document _active;
      private bool _inEvent, _quit;
      protected Process _host;

      public event DocumentBeforeSaveHandler DocumentBeforeSave;
      public event DocumentBeforeCloseHandler DocumentBeforeClose;

      public Documents Documents => _quit ? throw new COMException("The RPC server is unavailable.") : new Documents(this);
      public Document ActiveDocument => _active;
      public Window ActiveWindow => _active?.Window;
      /// <summary>
      /// Only stored in this stub, so setting it shows no window, whereas Word's Visible shows or
      /// hides its application window.
      /// </summary>
      public bool Visible { get; set; }
      public string Caption { get; set; } = "Word";
      /// <summary>
      /// A fixed value in this stub, whereas Word reports the version that is installed.
      /// </summary>
      public string Version => "16.0";
      public object WordBasic { get; } = new WordBasicObject();
      public Dialogs Dialogs { get; } = new Dialogs();

      public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
      {
         foreach (var d in _docs.ToArray()) d.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
         _quit = true;
         if (_host != null && !_host.HasExited) _host.Kill();
      }

      // As in Word, a Save/SaveAs that a BeforeSave handler makes raises BeforeSave again; BeforeClose
      // is not raised while a handler runs.
      internal bool BeforeSave(Document doc, bool saveAsUI)
      {
         bool cancel = false, outer = _inEvent;
         if (DocumentBeforeSave == null) return false;
         _inEvent = true;
         try { DocumentBeforeSave(doc, ref saveAsUI, ref cancel); } finally { _inEvent = outer; }
         return cancel;
      }

      internal bool BeforeClose(Document doc)
      {
         bool cancel = false;
         if (_inEvent || DocumentBeforeClose == null) return false;
         _inEvent = true;
         try { DocumentBeforeClose(doc, ref cancel); } finally { _inEvent = false; }
         return cancel;
      }
   }

   public class Application : _Application { }

   public class ApplicationClass : Application
   {
      public ApplicationClass()
      {
         var exe = Path.Combine(Path.GetTempPath(), "wordhost", "WinWord");
         if (!File.Exists(exe))
         {
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.Copy("/usr/bin/tail", exe);
         }
         _host = Process.Start(new ProcessStartInfo(exe, "--pid=" + Process.GetCurrentProcess().Id + " -f /dev/null") { UseShellExecute = false });
      }
   }

   public class WordBasicObject
   {
      // The stand-in never saves on its own.
      public int IsAutosaveEvent => 0;
   }

   public class Dialogs
   {
      public Dialog this[WdWordDialog dialog] => new Dialog();
   }

   public class Dialog
   {
      // No dialog is shown here; it is left with OK (-1).
      public int Show(ref object TimeOut) => -1;
   }

   public class Window
   {
      public string Caption { get; set; }
   }

   public enum WdWordDialog { wdDialogFileProperties }
   public enum WdBuiltInProperty { wdPropertyTitle, wdPropertySubject, wdPropertyAuthor, wdPropertyKeywords, wdPropertyComments, wdPropertyTimeCreated, wdPropertyTimeLastSaved }
   public enum WdFieldType { wdFieldEmpty, wdFieldMergeField }
   public enum WdMailMergeMainDocType { wdFormLetters }
   public enum WdOpenFormat { wdOpenFormatAuto }
   public enum WdMergeSubType { wdMergeSubTypeOther }
   public enum WdMailMergeDestination { wdSendToNewDocument, wdSendToPrinter }
}
