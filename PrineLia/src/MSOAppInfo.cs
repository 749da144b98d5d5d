/*
 * Drives Microsoft Word and Excel through COM interop to create and edit documents and templates
 * described by DocumentInfo and TemplateInfo. Each entry point first writes a local temp copy with
 * GetLocalCopyPath, from the document's bytes, the template's bytes or a stored blank file. It
 * then opens that copy in the Word or Excel instance reached through MSOOfficeInfo, writes the
 * metadata into built-in properties and saves back to the same path. Word documents with user
 * variables go through a mail merge: PrepareDataSource writes a one-record semicolon file,
 * InsertDocSelection aligns the merge field codes with its column names, and DoMailMerge runs the
 * merge into a new document. Excel workbooks are filled cell by cell through InsertIntoCell,
 * either from XML selection chunk files in InsertSelection or from user variables that name cells.
 * The class also acts as a COM IMessageFilter, and the constructor's appType, kept in AType,
 * chooses between the Word and Excel paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NordeLor;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using Microsoft.VisualBasic.FileIO;
using static NordeLor.Office;
using Office = NordeLor.Office;
using Task = System.Threading.Tasks.Task;
using Window = Microsoft.Office.Interop.Excel.Window;

namespace PrineLia
{
public partial class MSOAppInfo : AppInfo, IMessageFilter
{
   /// <summary>
   /// These three mode constants hide the base class constants of the same names with new; the
   /// two-argument InsertUserVariables and InsertDocSelection overloads forward MODE_MERGEFIELD.
   /// </summary>
   public new const int MODE_MERGEFIELD = 0;

   public new const int MODE_DOCVARIABLE = 1;

   public new const int MODE_USERVARIABLE = 2;

   /// <summary>
   /// Number format used by every Double.Parse in InsertIntoCell. It is static, so each call of the
   /// appType constructor replaces it for all instances; it copies the installed UI culture and
   /// changes only the decimal separator, keeping that culture's group separator.
   /// </summary>
   protected static NumberFormatInfo _nfi;
   /// <summary>
   /// Counter compared with _maxRetries in RetryRejectedCall.
   /// </summary>
   private int _retries;
   private const int _maxRetries = 2;
   /// <summary>
   /// Template extension without a leading dot, set by the constructor and returned by DocTypeToExt
   /// for unknown document types when a template extension is asked for.
   /// </summary>
   protected string ExtensionTpl;
   /// <summary>
   /// Filter that was registered before RegisterFilter installed this instance;
   /// CoRegisterMessageFilter hands it back through its out parameter.
   /// </summary>
   private IMessageFilter oldMessageFilter;

   /// <summary>
   ///     Set window to foreground.
   /// </summary>
   /// <param name="hWnd">Window handle</param>
   /// <returns>True if successful.</returns>
   [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
   public static extern bool SetForegroundWindow(int hWnd);

   /// <summary>
   /// ole32 entry point that installs an IMessageFilter for the calling thread's apartment and
   /// returns the filter it replaces.
   /// </summary>
   [DllImport("ole32.dll")]
   private static extern int CoRegisterMessageFilter(IMessageFilter lpMessageFilter, out IMessageFilter lplpMessageFilter);


   /// <summary>
   /// Runs RegisterFilter on a new single-threaded-apartment thread, because COM message filters
   /// can only be registered from STA threads; the caller does not wait for that thread.
   /// </summary>
   internal void InvokeAsyncCall()
   {
      Thread thread = new Thread(RegisterFilter);
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
   }

   /// <summary>
   /// Installs this object as the message filter of the current thread, keeps the previous filter
   /// in oldMessageFilter, then sleeps three seconds before returning.
   /// </summary>
   private void RegisterFilter()
   {
      CoRegisterMessageFilter(this, out oldMessageFilter);
      Thread.Sleep(3000);
   }

   /// <summary>
   /// Leaves AType, Name, the extensions and _nfi untouched, so numeric parsing in InsertIntoCell
   /// uses whatever _nfi an earlier MSOAppInfo(int) call left, or the current culture if none did.
   /// </summary>
   public MSOAppInfo()
   {
   }

   //implemented functions of IMessageFilter
   public int HandleInComingCall(uint dwCallType, IntPtr htaskCaller, uint dwTickCount, INTERFACEINFO[] lpInterfaceInfo)
   {
      return 1; //SERVERCALL_ISHANDLED;
   }

   /// <summary>
   /// Called by COM when the Office server rejects an outgoing call. Logs each rejection and
   /// returns 1 while _retries is below _maxRetries (2), otherwise 0; COM uses the value to decide
   /// whether and when the call is repeated.
   /// </summary>
   public int RetryRejectedCall(IntPtr htaskCallee, uint dwTickCount, uint dwRejectType)
   {
      var iret = 0;

      Log("RetryRejectedCall");
      if (_retries < _maxRetries)
         iret = 1;

      return iret; //retry on the same interval you specified
   }

   /// <summary>
   /// Logs and returns the same value for every message that arrives while an outgoing COM call is
   /// waiting.
   /// </summary>
   public int MessagePending(IntPtr htaskCallee, uint dwTickCount, uint dwPendingType)
   {
      Log("MessagePending");
      return 1; // Continue
   }

   /// <summary>
   /// Chooses the Office application by appType and sets the display name and the default
   /// extensions used by DocTypeToExt. An appType matching none of WORD, EXCEL or POWERPOINT leaves
   /// Name, Extension and ExtensionTpl unset. Excel uses xlsx for templates as well.
   /// </summary>
   public MSOAppInfo(int appType)
   {
      AType = appType;
      Log("Application Type: " + AType);
      switch (AType)
      {
         case WORD:
            Name = "Word";
            Extension = "docx";
            ExtensionTpl = "dotx";
            break;
         case EXCEL:
            Name = "Excel";
            Extension = "xlsx";
            ExtensionTpl = "xlsx";
            break;
         case POWERPOINT:
            Name = "Powerpoint";
            Extension = "pptx";
            ExtensionTpl = "potx";
            break;
      }
      // The culture's NumberFormat is read-only, so it is cloned before the separator is changed;
      // afterwards "1234.5" parses as 1234.5 even on a system whose culture uses a comma as the
      // decimal sign.
      _nfi = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
      _nfi.NumberDecimalSeparator = ".";
   }

   /// <summary>
   /// Turns zero-based column i and row j into an A1-style address: i 0..25 gives A..Z, 26..51
   /// AA..AZ, 52..77 BA..BZ, 78..103 CA..CZ, and the row becomes j + 1. Examples: (2, 0) gives
   /// "C1"; (30, 4) takes the second branch, 30 - 26 = 4 gives 'E', so the result is "AE5".
   /// </summary>
   public static string PosToPosStr(int i, int j)
   {
      var pos = "";

      if (i <= 25)
         pos += new string((char)(65 + i), 1);
      else if (i >= 26 && i <= 51)
         pos += "A" + new string((char)(65 + (i - 26)), 1);
      else if (i >= 52 && i <= 77)
         pos += "B" + new string((char)(65 + (i - 52)), 1);
      else if (i >= 78 && i <= 103)
         pos += "C" + new string((char)(65 + (i - 78)), 1);
      else
         pos = null;
      pos += j + 1;
      return pos;
   }

   /// <summary>
   /// Colours the rectangle from (x1, y1) to (x2, y2), zero-based column and row pairs turned into
   /// addresses by PosToPosStr, e.g. (0, 0, 3, 0) covers A1:D1. "CustomStyleHeader" gives black
   /// text on light grey, "CustomStyleBody" black on white; any other style name changes nothing
   /// and still returns true. Returns false after logging when Excel throws, which InsertSelection
   /// answers with one retry.
   /// </summary>
   private bool ChangeCellsBackgroundColor(int x1, int y1, int x2, int y2, string customStyle, Worksheet worksheet)
   {
      var pos1 = PosToPosStr(x1, y1);
      var pos2 = PosToPosStr(x2, y2);

      if (pos1 == null || pos2 == null)
         return false;
      try
      {
         var range = worksheet.get_Range(pos1, pos2);
         if (customStyle.Equals("CustomStyleHeader"))
         {
            // ColorTranslator.ToOle turns the .NET colour into the OLE colour integer that Excel's
            // Color properties take.
            range.Font.Color = ColorTranslator.ToOle(Color.Black);
            range.Interior.Color = ColorTranslator.ToOle(Color.LightGray);
         }
         else if (customStyle.Equals("CustomStyleBody"))
         {
            range.Font.Color = ColorTranslator.ToOle(Color.Black);
            range.Interior.Color = ColorTranslator.ToOle(Color.White);
         }
      }
      catch (Exception e)
      {
         Log("MSOAppInfo.ChangeCellsBackgroundColor: " + e.Message);
         return false;
      }

      return true;
   }

   /// <summary>
   /// Text overload: the value is stored with the text format, so strings such as "0042" keep their
   /// leading zeros.
   /// </summary>
   private bool InsertIntoCell(string pos, string strValue, Worksheet worksheet)
   {
      return InsertIntoCell(pos, strValue, XMLTable.COLTYPE_TEXT, worksheet);
   }

   /// <summary>
   /// Coordinate form of the text overload.
   /// </summary>
   private bool InsertIntoCell(int nCellX, int nCellY, string strValue, Worksheet worksheet)
   {
      return InsertIntoCell(nCellX, nCellY, strValue, XMLTable.COLTYPE_TEXT, worksheet);
   }

   /// <summary>
   /// Converts zero-based coordinates with PosToPosStr and passes on to the address overload, e.g.
   /// (1, 2) writes to B3.
   /// </summary>
   private bool InsertIntoCell(int nCellX, int nCellY, string strValue, int nColType, Worksheet worksheet)
   {
      var pos = PosToPosStr(nCellX, nCellY);

      return InsertIntoCell(pos, strValue, nColType, worksheet);
   }

   /// <summary>
   /// Writes one value into a single cell, converting it according to nColType. pos may carry a
   /// number format after '!', e.g. "B3!#,##0.00" targets B3 and hands "#,##0.00" to the currency
   /// case; only the first two parts of the split are used. A null pos returns false at once, and
   /// any exception is logged with value and column type and returns false so callers can retry.
   /// </summary>
   private bool InsertIntoCell(string pos, string strValue, int nColType, Worksheet worksheet)
   {
      var dblValue = 0.0;

      if (pos == null)
         return false;
      try
      {
         string numberformat = null;
         // Without '!' the split yields one part, so pos stays as given and numberformat stays
         // null.
         var posParts = pos.Split('!');
         if (posParts.Length > 1)
         {
            numberformat = posParts[1];
            pos = posParts[0];
         }
         var range = worksheet.get_Range(pos, pos);
         switch (nColType)
         {
            case XMLTable.COLTYPE_TEXT:
               // The "@" format makes Excel keep the string as text instead of turning values like
               // "0042" or "1-2" into numbers or dates; null becomes an empty string.
               range.NumberFormat = "@";
               range.Value = strValue != null ? strValue : "";
               break;
            case XMLTable.COLTYPE_DATE:
               // Dates must be exactly ten characters with day at 0-1, month at 3-4 and year at
               // 6-9, e.g. "24.12.2020"; the separator characters are not checked. Any other
               // length is only logged and the cell keeps its value.
               if (strValue != null && strValue.Length == 10)
               {
                  var tag = strValue.Substring(0, 2);
                  var monat = strValue.Substring(3, 2);
                  var jahr = strValue.Substring(6, 4);
                  var j = 2016;
                  // The parsed numbers only validate the three parts; the formula below is built
                  // from the original substrings.
                  var yearOk = Int32.TryParse(jahr, out j);
                  var m = 1;
                  var monthOk = Int32.TryParse(monat, out m);
                  var t = 1;
                  var dayOk = Int32.TryParse(tag, out t);

                  // Builds =DATE(year,month,day), e.g. "24.12.2020" gives =DATE(2020,12,24), and
                  // sets Formula by late binding with culture 1033 (en-US) so the English function
                  // name and comma separators are used whatever language Excel runs in.
                  if (yearOk & monthOk & dayOk)
                     typeof(Microsoft.Office.Interop.Excel.Range).InvokeMember("Formula", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, range, new object[] { "=DATE(" + jahr + "," + monat + "," + tag + ")" }, CultureInfo.GetCultureInfo(1033));
                  else
                     Log("Wrong date format: " + strValue);
               }
               else
                  Log("Wrong date format: " + strValue);

               break;
            case XMLTable.COLTYPE_CURRENCY:
               // Empty or null writes 0.0. Without a number format every comma counts as a
               // thousands separator and is dropped, e.g. "1,234.50" becomes 1234.50; with a
               // format the commas stay in the string given to Double.Parse, and the format is set
               // on the cell before its value.
               if (strValue != null && "" != strValue)
               {
                  if (numberformat == null)
                  {
                     strValue = strValue.Replace(",", "");
                  }
                  else
                  {
                     range.NumberFormat = numberformat;
                  }

                  // Text that cannot be parsed is logged and written as 0.0 rather than failing
                  // the cell.
                  try
                  {
                     dblValue = Double.Parse(strValue, _nfi);
                  }
                  catch (Exception e)
                  {
                     Office.LogError("MSOAppInfo.InsertIntoCell", e);
                     dblValue = 0.0;
                  }
                  range.Value = dblValue;
               }
               else
                  range.Value = 0.0;

               break;
            case XMLTable.COLTYPE_NUMBER:
               // Number columns always drop commas before parsing with _nfi, e.g. "12,000.5"
               // becomes 12000.5; empty or null writes 0.0, and a parse error is logged and also
               // writes 0.0.
               if (strValue != null && "" != strValue)
               {
                  strValue = strValue.Replace(",", "");
                  try
                  {
                     dblValue = Double.Parse(strValue, _nfi);
                  }
                  catch (Exception e)
                  {
                     Office.LogError("MSOAppInfo.InsertIntoCell", e);
                     dblValue = 0.0;
                  }
                  range.Value = dblValue;
               }
               else
                  range.Value = 0.0;

               break;
            case XMLTable.COLTYPE_FORMULA:
               // The string is assigned to Formula unchanged, so it must already be something
               // Excel accepts as a formula or a constant.
               range.Formula = strValue;
               break;
            default:
               // Unknown column types store the raw string like text but without the "@" format,
               // so Excel may still convert it.
               range.Value = strValue != null ? strValue : "";
               break;
         }
      }
      catch (Exception e)
      {
         Log("MSOAppInfo.InsertIntoCell: " + e.Message);
         Log("MSOAppInfo.InsertIntoCell: Value: " + strValue);
         Log("MSOAppInfo.InsertIntoCell: ColType: " + nColType);

         return false;
      }

      return true;
   }

   /// <summary>
   /// Fills workbook from docInfo.SSheets: worksheet n + 1 receives the rows of SSheets[n]'s
   /// selection results, read from XML chunk files named by OfficeInfo.CreateSelFilename(SRID,
   /// chunk). Sheets are renamed or appended first so the counts match, progress is shown in the
   /// Excel window caption, and the chunk files are deleted at the end with failures only logged.
   /// </summary>
   private void InsertSelection(DocumentInfo docInfo, Workbook workbook)
   {
      Log("Start MSOAppInfo.InsertSelection (Excel)...");

      workbook.Author = docInfo.Author;
      workbook.Title = docInfo.Title;

      // Progress goes to Excel's active window, not to a window taken from workbook.
      var window = MSOOfficeInfo.ExcelApp.ActiveWindow;
      window.Caption = docInfo.Title;
      var sheets = workbook.Worksheets;
      var cntBefore = sheets.Count;
      var ssheets = docInfo.SSheets;
      var cntSheets = ssheets.Length;

      // Renames existing sheets: each sheet with a matching SSheet gets that SSheet's name when
      // TitleMode is TITLEMODE_FIXED and the name is set, otherwise "Tabelle n" with its one-based
      // position. Sheets beyond the SSheets count keep their names; Worksheets is one-based, hence
      // sheets[i + 1].
      for (var i = 0; i < sheets.Count; i++)
      {
         var worksheet = (Worksheet)sheets[i + 1];
         if (i < cntSheets)
         {
            var ssheet = ssheets[i];
            var name = ssheet.Name;
            if (SSheet.TITLEMODE_FIXED == ssheet.TitleMode && name != null)
               worksheet.Name = name;
            else
               worksheet.Name = "Tabelle " + (i + 1);
         }
      }

      // Appends a sheet for each SSheet the workbook lacks. On each pass the sheet count equals i,
      // so sheets[i] is the current last sheet and the new sheet goes after it; e.g. with 1
      // existing sheet and 3 SSheets, two sheets are appended at positions 2 and 3.
      for (var i = cntBefore; i < cntSheets; i++)
      {
         var ssheet = ssheets[i];
         var name = ssheet.Name;
         if (SSheet.TITLEMODE_FIXED == ssheet.TitleMode && name != null)
            ((Worksheet)sheets.Add(Missing.Value, sheets[i], Missing.Value, XlSheetType.xlWorksheet)).Name = name;
         else
            ((Worksheet)sheets.Add(Missing.Value, sheets[i], Missing.Value, XlSheetType.xlWorksheet)).Name = "Tabelle " +
               (i + 2);
      }

      var allFilenames = new List<string>();
      // Each selection result is split into MaxNo XML chunk files, read in order so that rows
      // continue across chunks of one result.
      for (var worksheetID = 0; worksheetID < cntSheets; worksheetID++)
      {
         var worksheet = (Worksheet)sheets[worksheetID + 1];
         var selresults = ssheets[worksheetID].SelResults;
         var selresCnt = selresults.Length;
         for (var selresNo = 0; selresNo < selresCnt; selresNo++)
         {
            var selresult = selresults[selresNo];
            int j;
            int rowNo = 0;
            // absoluteRowNo starts at -1 and is incremented before use, so the first data row
            // lands on row index y + 0 = 1, Excel row 2, under the header; it and x start again
            // with each selection result.
            int absoluteRowNo = -1;
            int cntXML;
            int i;
            var x = 0;
            var y = 0;

            var srSize = selresult.SRSize;

            cntXML = selresult.MaxNo;
            var srID = selresult.SRID;
            for (i = 0; i < cntXML; i++)
            {
               // Each chunk name is recorded before reading so the loop at the end can delete it.
               var filename = OfficeInfo.CreateSelFilename(srID, i);
               allFilenames.Add(filename);
               // A missing chunk file throws FileNotFoundException out of InsertSelection before
               // the deletion loop runs.
               var input = new FileStream(filename, FileMode.Open);

               var table = XMLTable.GetXMLTable(input);
               input.Close();

               // Column metadata is read from every chunk; it supplies the header names and each
               // column's type for conversion.
               var meta = table.GetMeta();
               var columns = meta.GetColumns();

               // Only the first chunk of the first selection result writes the header: column
               // names in row 1 on light grey, from column 0 to columns.Length - 1. Each write
               // that returns false is tried once more after 20 ms; a second failure is not
               // reported.
               if (selresNo == 0 && i == 0)
               {
                  if (!ChangeCellsBackgroundColor(0, 0, columns.Length - 1, 0, "CustomStyleHeader", worksheet))
                  {
                     Thread.Sleep(20);
                     ChangeCellsBackgroundColor(0, 0, columns.Length - 1, 0, "CustomStyleHeader", worksheet);
                  }
                  for (j = 0; j < columns.Length; j++)
                     if (!InsertIntoCell(j, 0, columns[j].GetName(), worksheet))
                     {
                        Thread.Sleep(20);
                        InsertIntoCell(j, 0, columns[j].GetName(), worksheet);
                     }
               }

               // Data rows start one row below the header; y is that fixed offset and
               // absoluteRowNo the running row count.
               y = 1;

               var content = table.GetContent();
               var rows = content.GetRows();

               for (rowNo = 0; rowNo < rows.Length; rowNo++)
               {
                  // The caption before a row counts rows already written; e.g. x = 50 of srSize =
                  // 200 shows "50 von 200 Datensätzen (25 %)". The float casts keep the division
                  // from truncating to 0 before it is multiplied by 100.
                  window.Caption = docInfo.Title + " / Tabelle " + (worksheetID + 1) + "/" + cntSheets +
                     ", Selektionsergebnis " + (selresNo + 1) + "/" + selresCnt + ": " + x + " von " + srSize +
                     " Datensätzen (" + (int)((float)x / (float)srSize * 100.0) + " %) exportiert";

                  absoluteRowNo++;
                  x++;

                  var values = rows[rowNo].GetValues();
                  // The row range is given the white body style before its cells are written.
                  ChangeCellsBackgroundColor(0, y + absoluteRowNo, values.Length, y + absoluteRowNo, "CustomStyleBody",
                     worksheet);
                  for (j = 0; j < values.Length; j++)
                  {
                     // Each value is converted by its column's type from the chunk metadata, with
                     // the same single retry after 20 ms as the header.
                     if (!InsertIntoCell(j, y + absoluteRowNo, values[j].GetVal(), columns[j].GetColType(), worksheet))
                     {
                        Thread.Sleep(20);
                        InsertIntoCell(j, y + absoluteRowNo, values[j].GetVal(), columns[j].GetColType(), worksheet);
                     }
                  }
                  // The caption after a row includes that row, so the last row of a result shows
                  // 100 % when srSize equals the number of rows read.
                  window.Caption = docInfo.Title + " / Tabelle " + (worksheetID + 1) + "/" + cntSheets +
                     ", Selektionsergebnis " + (selresNo + 1) + "/" + selresCnt + ": " + x + " von " + srSize +
                     " Datensätzen (" + (int)((float)x / (float)srSize * 100.0) + " %) exportiert";
               }
            }
         }
      }

      // Deletes every chunk file read above; a file that cannot be deleted is logged and the loop
      // goes on with the next.
      for (var i = 0; i < allFilenames.Count; i++)
         try
         {
            if (File.Exists(allFilenames[i]))
               File.Delete(allFilenames[i]);
         }
         catch (Exception e)
         {
            Office.LogError("MSOAppInfo.InsertSelection", e);
         }
      Log("MSOAppInfo.InsertSelection (Excel) returns...");
   }

   /// <summary>
   /// Forwards with MODE_MERGEFIELD as the variable mode.
   /// </summary>
   private void InsertUserVariables(DocumentInfo docInfo, Document doc)
   {
      InsertUserVariables(docInfo, doc, MODE_MERGEFIELD);
   }

   /**
    * 
    * @param docType {OfficeInfo.DOCTYPE_WORD, OfficeInfo.DOCTYPE_EXCEL, OfficeInfo.DOCTYPE_POWERPOINT, OfficeInfo.DOCTYPE_PDF, OfficeInfo.DOCTYPE_MSO_WORD, OfficeInfo.DOCTYPE_MSO_EXCEL, OfficeInfo.DOCTYPE_MSO_POWERPOINT}
    * @return
    * @see NordeLor.DocumentInfo#DocumentType
    */
   private string DocTypeToExt(int docType)
   {
      // Shorthand for the document, not template, extension.
      return DocTypeToExt(docType, false);
   }

   /**
    * 
    * @param docType {OfficeInfo.DOCTYPE_WORD, OfficeInfo.DOCTYPE_EXCEL, OfficeInfo.DOCTYPE_POWERPOINT, OfficeInfo.DOCTYPE_PDF, OfficeInfo.DOCTYPE_MSO_WORD, OfficeInfo.DOCTYPE_MSO_EXCEL, OfficeInfo.DOCTYPE_MSO_POWERPOINT}
    * @param isTemplate
    * @return
    * @see NordeLor.DocumentInfo#DocumentType
    */
   private string DocTypeToExt(int docType, bool isTemplate)
   {
      // Maps a document type to a dotted extension, taking the template variant when isTemplate is
      // set: OpenDocument types give .odt/.ott, .odc/.otc and .odp/.otp, Office types .docx/.dotx,
      // .xlsx/.xlsx and .pptx/.potx, and PDF gives .pdf either way. Unknown types fall back to
      // Extension or ExtensionTpl from the constructor. Example: DOCTYPE_MSO_WORD with isTemplate
      // true gives ".dotx".
      string strReturn;
      string strTemplate;

      switch (docType)
      {
         case OfficeInfo.DOCTYPE_WORD:
            strReturn = ".odt";
            strTemplate = ".ott";
            break;
         case OfficeInfo.DOCTYPE_EXCEL:
            strReturn = ".odc";
            strTemplate = ".otc";
            break;
         case OfficeInfo.DOCTYPE_POWERPOINT:
            strReturn = ".odp";
            strTemplate = ".otp";
            break;
         case OfficeInfo.DOCTYPE_PDF:
            strReturn = ".pdf";
            strTemplate = ".pdf";
            break;
         case OfficeInfo.DOCTYPE_MSO_WORD:
            strReturn = ".docx";
            strTemplate = ".dotx";
            break;
         case OfficeInfo.DOCTYPE_MSO_EXCEL:
            strReturn = ".xlsx";
            strTemplate = ".xlsx";
            break;
         case OfficeInfo.DOCTYPE_MSO_POWERPOINT:
            strReturn = ".pptx";
            strTemplate = ".potx";
            break;
         default:
            strReturn = Extension;
            strTemplate = ExtensionTpl;
            break;
      }

      if (!isTemplate)
         return strReturn;
      return strTemplate;
   }

   /**
    * Depending on the document and template data some local copy of a document template 
    * has to be created. These are the rules:
    * 1. If docInfo.binary is set then write that binary to local temp copy (special case: updated documents from document repository)
    * 2. If docInfo.title ist != null and docInfo.binary is null then a new and empty document will be built from template => write template to temp copy
    * 3. If docInfo.title is null and docInfo.binary is null then it is short for a new, empty document => take template binary to write empty document to local temp copy
    * 4. If docInfo.title is null and docInfo.binary is not null then the selected document will be opened from the template. That case is treated in step 1. (You can say that this is a kind of legacy case)
    * @param docInfo
    * @param templInfo
    * @return path to temp copy of template
    */
   protected string GetLocalCopyPath(DocumentInfo docInfo, DocumentInfo templInfo)
   {
      // Uses the document extension for the copy.
      return GetLocalCopyPath(docInfo, templInfo, false);
   }

   /**
    * Depending on the document and template data some local copy of a document template 
    * has to be created. These are the rules:
    * 1. If docInfo.binary is set then write that binary to local temp copy (special case: updated documents from document repository)
    * 2. If docInfo.title ist != null and docInfo.binary is null then a new and empty document will be built from template => write template to temp copy
    * 3. If docInfo.title is null and docInfo.binary is null then it is short for a new, empty document => take template binary to write empty document to local temp copy
    * 4. If docInfo.title is null and docInfo.binary is not null then the selected document will be opened from the template. That case is treated in step 1. (You can say that this is a kind of legacy case)
    * @param docInfo
    * @param templInfo
    * @param isTemplate
    * @return path to temp copy of template
    */
   protected string GetLocalCopyPath(DocumentInfo docInfo, DocumentInfo templInfo, bool isTemplate)
   {
      // Makes sure Office.TempDir ends in a separator, accepting either slash, and creates the
      // directory when it is absent.
      var dir = !Office.TempDir.EndsWith("\\") && !Office.TempDir.EndsWith("/")
         ? Office.TempDir + Path.DirectorySeparatorChar
         : Office.TempDir;

      if (!Directory.Exists(dir))
         Directory.CreateDirectory(dir);

      string localTmpCopyPath = null;
      string filename = null;
      // The subfolder prefix tells a template copy from a document copy; the folder name then gets
      // DateTime.Now.Ticks / 10000, the current time in milliseconds, e.g. "doc63712345678901".
      var name = docInfo is TemplateInfo ? "templ" : "doc";
      // This if has no braces, so the else below belongs to the inner if about docInfo.Binary.
      // The else-if on templInfo.Binary pairs with the outer condition and runs only when templInfo
      // has a title.
      if (templInfo == null || templInfo.Title == null)
         if (docInfo.Binary != null && docInfo.Binary.Length > 0)
         {
            // A new timestamped folder per call keeps copies with equal titles apart; two calls in
            // the same millisecond share the folder, which CreateDirectory accepts.
            var directory = (dir + name + DateTime.Now.Ticks / 10000).Replace('/', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(directory);
            // The title becomes the file name, "Unknown" when null, normalised by
            // OfficeInfo.FilenameNormalizeWithoutUmlauts; the extension follows the document's
            // type.
            filename = docInfo.Title == null ? "Unknown" : docInfo.Title;
            filename = OfficeInfo.FilenameNormalizeWithoutUmlauts(filename);
            localTmpCopyPath = (directory + "/" + filename + DocTypeToExt(docInfo.DocumentType, isTemplate)).Replace(
               '/',
               Path.DirectorySeparatorChar);
            // The document's own bytes become the copy; WriteAllBytes replaces a file already at
            // that path.
            File.WriteAllBytes(localTmpCopyPath, docInfo.Binary);
            // PDFs are not opened in Office: the shell opens the written file with its default
            // handler and the method returns null, so callers get no path to open.
            if (docInfo.DocumentType == OfficeInfo.DOCTYPE_PDF)
            {
               System.Diagnostics.Process.Start(localTmpCopyPath);
               return null;
            }
         }
         else
         {
            // No document bytes: an empty file is written from the stored blank Word or Excel
            // bytes held by MSOOfficeInfo, named after the document's title or else the
            // template's. For other types, such as PowerPoint, only the path is built and no file
            // is written.
            var directory = (dir + name + DateTime.Now.Ticks / 10000).Replace('/', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(directory);
            filename = docInfo.Title == null
               ? templInfo == null || templInfo.Title == null ? "Unknown" : templInfo.Title
               : docInfo.Title;
            filename = OfficeInfo.FilenameNormalizeWithoutUmlauts(filename);
            localTmpCopyPath = (directory + "/" + filename + DocTypeToExt(docInfo.DocumentType, isTemplate)).Replace('/', Path.DirectorySeparatorChar);
            if (docInfo.DocumentType == OfficeInfo.DOCTYPE_WORD || (docInfo.DocumentType == OfficeInfo.DOCTYPE_MSO_WORD && MSOOfficeInfo._baEmptyDoc != null))
               File.WriteAllBytes(localTmpCopyPath, MSOOfficeInfo._baEmptyDoc);
            if (docInfo.DocumentType == OfficeInfo.DOCTYPE_EXCEL || (docInfo.DocumentType == OfficeInfo.DOCTYPE_MSO_EXCEL && MSOOfficeInfo._baEmptyDoc != null))
               File.WriteAllBytes(localTmpCopyPath, MSOOfficeInfo._baEmptyXls);
         }
      else if (templInfo.Binary != null && templInfo.Binary.Length > 0)
      {
         // Template with title and bytes: the template itself is copied and the template's type
         // picks the extension, so the new document starts as a copy of it.
         var directory = (dir + name + DateTime.Now.Ticks / 10000).Replace('/', Path.DirectorySeparatorChar);
         Directory.CreateDirectory(directory);
         filename = docInfo.Title == null
            ? templInfo.Title == null ? "Unknown" : templInfo.Title
            : docInfo.Title;
         filename = OfficeInfo.FilenameNormalizeWithoutUmlauts(filename);
         localTmpCopyPath = (directory + "/" + filename + DocTypeToExt(templInfo.DocumentType, isTemplate))
            .Replace('/', Path.DirectorySeparatorChar);
         File.WriteAllBytes(localTmpCopyPath, templInfo.Binary);
      }
      // Returns null when templInfo has a title but no binary, because no copy is written in that
      // case.
      return localTmpCopyPath;
   }

   private DataSource InsertDocSelection(DocumentInfo docInfo, Document doc)
   {
      // Forwards with MODE_MERGEFIELD.
      return InsertDocSelection(docInfo, doc, MODE_MERGEFIELD);
   }

   /// <summary>
   /// Rewrites each merge field's code so it matches the column names PrepareDataSource writes: the
   /// literal "Vermittler. " and then every '.' are removed, e.g. " MERGEFIELD Kunde.Name " becomes
   /// " MERGEFIELD KundeName ", just as the variable "Kunde.Name" becomes the header "KundeName".
   /// The field's code, stripped of DOCVARIABLE and \*MERGEFORMAT, is also removed from
   /// hashSelElementNames. Word's Fields collection is one-based.
   /// </summary>
   private void PrepareMailMerge(Document doc, Hashtable hashSelElementNames)
   {
      for (var n = 1; n <= doc.Fields.Count; n++)
      {
         var field = doc.Fields[n];
         if (field == null || WdFieldType.wdFieldMergeField != field.Type)
            continue;

         var selElementName = field.Code.Text;
         var newResult = selElementName;
         selElementName = selElementName.Trim().Replace("DOCVARIABLE", "").Replace("\\*MERGEFORMAT", "");
         if (newResult == null)
            continue;

         newResult = newResult.Replace("Vermittler. ", "");
         newResult = newResult.Replace(".", "");
         field.Code.Text = newResult;
         // Hashtable.Remove ignores absent keys, so the catch only sees failures such as a null
         // key.
         try
         {
            hashSelElementNames.Remove(selElementName);
         }
         catch (Exception e)
         {
            Log("Error removing element '" + selElementName + "': " + e.Message);
         }
      }
   }

   /// <summary>
   /// Prepares a Word document for a merge driven by user variables. Returns null without creating
   /// a data source when the document has no merge fields; otherwise creates an MSODataSource keyed
   /// by pmg, the ticks value CreateDocument also hands to PrepareDataSource, aligns the field
   /// codes through PrepareMailMerge and refreshes all fields.
   /// </summary>
   private DataSource InsertDocSelection(UserVariable[] userVariables, Document doc, long pmg)
   {
      DataSource ds = null;
      try
      {
         var mergefieldsCnt = 0;
         for (var n = 1; n <= doc.Fields.Count; n++)
         {
            var field = doc.Fields[n];
            if (field is null || WdFieldType.wdFieldMergeField != field.Type)
               continue;
            mergefieldsCnt++;
         }

         if (0 == mergefieldsCnt)
         {
            Log("Document does not contain any MergeFields");
            return null;
         }

         ds = new MSODataSource(pmg);
         ds.Create();

         // Keys are "<name>"; Hashtable.Add throws on a repeated variable name, which the catch
         // below logs while still returning the data source already created.
         if (userVariables != null && userVariables.Length > 0)
         {
            var hashSelElementNames = new Hashtable();
            for (var i = 0; i < userVariables.Length; i++)
            {
               var key = "<" + userVariables[i].GetName() + ">";
               hashSelElementNames.Add(key, i);
            }

            PrepareMailMerge(doc, hashSelElementNames);
            // Fields.Update makes Word evaluate every field again after the codes were rewritten.
            doc.Fields.Update();
         }
      }
      catch (Exception e)
      {
         Office.LogError("MSOAppInfo.InsertDocSelection", e);
         return ds;
      }
      Log("MSOAppInfo.InsertDocSelection returns...");
      return ds;
   }

   /// <summary>
   /// Selection-data variant: takes the first selection result of the first SSheet, creates an
   /// MSODataSource for its SRID, reads chunk 0 for the column names, aligns the merge fields
   /// through PrepareMailMerge, refreshes them and deletes all chunk files of that result. Errors
   /// are logged and whatever ds holds is returned.
   /// </summary>
   private DataSource InsertDocSelection(DocumentInfo docInfo, Document doc, int docVariableMode)
   {
      Log("Start MSOAppInfo.InsertDocSelection...");

      DataSource ds = null;
      try
      {
         // Counts fields of every type, not only merge fields; if enumerating them throws, the
         // count stays as it was and a zero count returns null.
         var mergefieldsCnt = 0;
         try
         {
            foreach (Field field in doc.Fields)
               mergefieldsCnt++;
         }
         catch (Exception e)
         {
            Log("MSOAppInfo.InsertDocSelection: No Fields of any kind in document: " + e.Message);
         }

         if (0 == mergefieldsCnt)
         {
            Log("MSOAppInfo.InsertDocSelection: No MergeFields exist, no data source created.");
            Log("MSOAppInfo.InsertDocSelection returns...");
            return null;
         }

         // With no SSheets, selResults is null and reading SRID throws; the outer catch logs it
         // and returns ds, still null.
         var sSheets = docInfo.SSheets == null || docInfo.SSheets.Length == 0 ? null : docInfo.SSheets[0];
         var selResults = sSheets == null ? null : sSheets.SelResults[0];
         var srID = selResults.SRID;
         ds = new MSODataSource(srID);
         ds.Create();

         // Only chunk 0 is opened; its metadata supplies the column names used as keys.
         var input = new FileStream(OfficeInfo.CreateSelFilename(srID, 0), FileMode.Open);

         var xmlTable = selResults == null ? null : XMLTable.GetXMLTable(input);
         input.Close();

         var meta = xmlTable.GetMeta();
         var columns = meta.GetColumns();

         if (columns != null && columns.Length != 0)
         {
            // Keys are "<column>" mapped to the column index; a repeated column name makes Add
            // throw into the outer catch.
            var hashSelElementNames = new Hashtable();
            for (var i = 0; i < columns.Length; i++)
            {
               var key = "<" + columns[i].GetName() + ">";
               hashSelElementNames.Add(key, i);
            }

            var selresCnt = selResults.SRSize;
            var allFilenames = new List<string>();
            // The chunk names are collected only so they can be deleted after Fields.Update; their
            // contents are not read here.
            for (var i = 0; i < selResults.MaxNo; i++)
            {
               var filename = OfficeInfo.CreateSelFilename(srID, i);
               allFilenames.Add(filename);
            }
            PrepareMailMerge(doc, hashSelElementNames);


            doc.Fields.Update();
            for (var i = 0; i < allFilenames.Count; i++)
            {
               try
               {
                  if (File.Exists(allFilenames[i]))
                     File.Delete(allFilenames[i]);
               }
               catch (Exception e)
               {
                  Office.LogError("MSOAppInfo.InsertDocSelection; delete XMLTables", e);
               }
            }
         }
      }
      catch (Exception e)
      {
         Office.LogError("MSOAppInfo.InsertDocSelection", e);
         return ds;
      }

      Log("MSOAppInfo.InsertDocSelection returns...");

      return ds;
   }

   /// <summary>
   /// Runs a form-letter merge of doc against the semicolon-delimited file at ds.URL. Merge fields
   /// whose code names no column of that file's first line are first unlinked to empty text. The
   /// main document is closed unsaved; the result goes to the printer or to a new Word document
   /// returned in newDoc. Returns the path under which the caller should save the result, null when
   /// printing or when saveable is false; errors are only logged.
   /// </summary>
   private string DoMailMerge(DocumentInfo docInfo, DataSource ds, string docPath, Document doc, out Document newDoc, bool saveable)
   {
      Log("Start MSOAppInfo.DoMailMerge...");

      string newDocPath = null;
      newDoc = null;
      string[] fieldsInDataSource = null;
      try
      {
         // align template and data file
         // Avoid merge errors if a merge field asks for a value which is not contained in the data source 
         using (TextFieldParser tfp = new TextFieldParser(ds.URL))
         {
            // Only the first line, the column names, is read; TextFieldParser treats quoted fields
            // as enclosed by default, so names come back without their quotes.
            tfp.TextFieldType = FieldType.Delimited;
            tfp.SetDelimiters(";");
            fieldsInDataSource = tfp.ReadFields();
         }

         var cnti = 0;
         foreach (Field field in doc.Fields)
         {
            // Only merge fields are checked; fields of other types are left as they are.
            if (field.Type != WdFieldType.wdFieldMergeField)
               continue;
            {
               var fcode = field.Code.Text;
               // A null field code is treated as empty and so matches no column.
               if (fcode == null)
                  fcode = "";

               var found = false;
               foreach (var fielddsName in fieldsInDataSource)
               {
                  // Whole-word, case-insensitive search for each column name in the field code,
                  // e.g. "KundeName" matches " MERGEFIELD kundename " but not " MERGEFIELD
                  // KundeNameAlt "; the name is escaped so its characters are taken literally.
                  found = Regex.IsMatch(fcode, @"\b" + Regex.Escape(fielddsName) + @"\b", RegexOptions.IgnoreCase);
                  if (found)
                     break;
               }
               // A field without a matching column is emptied and unlinked, which leaves plain
               // empty text that the merge no longer evaluates.
               if (!found)
               {
                  Log("Mergefield not available in data source " + ++cnti + ": " + fcode);
                  field.Result.Text = "";
                  field.Unlink();
               }
            }
         }

         // Form letters: one copy of the main document per data record.
         var mM = doc.MailMerge;
         mM.MainDocumentType =
            WdMailMergeMainDocType.wdFormLetters;

         var optName = ds.URL;
         object optFormat = WdOpenFormat.wdOpenFormatAuto;
         object optConfirmConversions = false;
         object optReadOnly = false;
         object optLinkToSource = true;
         object optAddToRecentFiles = false;
         object optPasswordDocument = Missing.Value;
         object optPasswordTemplate = Missing.Value;
         object optRevert = false;
         object optWritePasswordDocument = Missing.Value;
         object optWritePasswordTemplate = Missing.Value;
         object optConnection = Missing.Value;
         object optSQLStatement = Missing.Value;
         object optSQLStatement1 = Missing.Value;
         object optOpenExclusive = Missing.Value;
         object optSubType = WdMergeSubType.wdMergeSubTypeOther;
         // Opens the file as the merge data source, linked to its source and not read-only,
         // without the conversion dialog.
         mM.OpenDataSource(optName, ref optFormat, ref optConfirmConversions,
            ref optReadOnly,
            ref optLinkToSource,
            ref optAddToRecentFiles,
            ref optPasswordDocument,
            ref optPasswordTemplate,
            ref optRevert,
            ref optWritePasswordDocument,
            ref optWritePasswordTemplate,
            ref optConnection,
            ref optSQLStatement,
            ref optSQLStatement1,
            ref optOpenExclusive,
            ref optSubType
         );

         // DirectPrint sends the merge straight to the printer; otherwise Word creates a new
         // document holding the result.
         mM.Destination = docInfo.DirectPrint ? WdMailMergeDestination.wdSendToPrinter : WdMailMergeDestination.wdSendToNewDocument;

         mM.SuppressBlankLines = true;
         mM.DataSource.FirstRecord = 1;
         // FirstRecord 1 and LastRecord -16, Word's wdDefaultLastRecord value, merge every record
         // from the first to the last.
         mM.DataSource.LastRecord = -16;
         object optFormat2 = false;
         // Pause is false, so the merge runs without stopping at a troubleshooting dialog.
         mM.Execute(ref optFormat2);
         mM.DataSource.Close();
         // The main document is closed without saving, so the local copy keeps its merge fields;
         // only the merge result stays open.
         object optSaveChanges = false;
         object optOriginalFormat = Missing.Value;
         object optRouteDocument = Missing.Value;
         ((_Document)doc).Close(ref optSaveChanges, ref optOriginalFormat, ref optRouteDocument);

         MSOOfficeInfo.WordApp.Visible = true;

         if (docInfo.DirectPrint)
         {
            // After direct printing, Word is quit when no document is left open.
            if (0 == MSOOfficeInfo.WordApp.Documents.Count)
            {
               Log("No more documents open after direct print => close MS Word instance.");
               MSOOfficeInfo.WordApp.Quit(ref optSaveChanges, ref optOriginalFormat, ref optRouteDocument);
            }
         }
         else
         {
            // After the main document closed, Word's active document is the merge result.
            newDoc = MSOOfficeInfo.WordApp.ActiveDocument;
            // For documents of realisation "DEFINO" the path swaps "Einzeldruck" for
            // "Finanzkonzept", e.g. ...\Einzeldruck.docx becomes ...\Finanzkonzept.docx; saveable
            // false drops the path.
            newDocPath = "DEFINO".Equals(docInfo.DocumentRealisation) ? docPath.Replace("Einzeldruck", "Finanzkonzept") : docPath;
            newDocPath = saveable ? newDocPath : null;
            // Raises the main window of the first running WinWord process; with no such process
            // the index access throws into the catch, which skips the caption and ds.Close().
            SetForegroundWindow(System.Diagnostics.Process.GetProcessesByName("WinWord")[0].MainWindowHandle.ToInt32());
            ((_Document)newDoc).Activate();
            MSOOfficeInfo.WordApp.ActiveWindow.Caption = saveable ? docInfo.Title : "Serienbrief: " + docInfo.Title;
         }

         // The data source object is closed once the merge has run; an error before this point
         // leaves it open.
         if (ds != null)
         {
            ds.Close();
         }
      }
      catch (Exception e)
      {
         Office.LogError("DoMailMerge", e);
      }

      Log("MSOAppInfo.DoMailMerge returns...");
      return newDocPath;
   }

   /// <summary>
   /// Adds a text custom property by late binding, since CustomDocumentProperties is an untyped COM
   /// collection; the arguments are name, LinkToContent false, the string type and value. Failures
   /// are only logged.
   /// </summary>
   public static void AddCustomDocumentProperty(Document doc, string name, object value)
   {
      var custProps = doc.CustomDocumentProperties;
      var propsType = custProps.GetType();
      Object[] parameters = { name, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, value };
      try
      {
         propsType.InvokeMember("Add", BindingFlags.InvokeMethod, null, custProps, parameters);
      }
      catch (Exception e)
      {
         Office.LogError("AddCustomDocumentProperty", e);
      }
   }
   /// <summary>
   /// Reads a custom property's Value by name and returns it as a string; a missing property or any
   /// other failure returns null.
   /// </summary>
   public static String GetCustomDocumentProperty(Document doc, string name)
   {
      var custProps = doc.CustomDocumentProperties;
      var propsType = custProps.GetType();
      Object[] parameters = { name };
      String val = null;
      try
      {
         var custProp = propsType.InvokeMember("Item", BindingFlags.GetProperty, null, custProps, parameters);
         val = custProp.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, custProp, new object[] { }).ToString();
      }
      catch (Exception)
      {
         // NOP
      }
      return val;
   }

   /// <summary>
   /// Replaces a custom property's value through the Item property setter, with name and value as
   /// its arguments; failures are only logged.
   /// </summary>
   public static void SetCustomDocumentProperty(Document doc, string name, string value)
   {
      var custProps = doc.CustomDocumentProperties;
      var propsType = custProps.GetType();
      Object[] parameters = { name, value };
      try
      {
         propsType.InvokeMember("Item", BindingFlags.SetProperty, null, custProps, parameters);
      }
      catch (Exception e)
      {
         Office.LogError("SetCustomDocumentProperty", e);
      }
   }

   /// <summary>
   /// Sets one built-in property of a Word document by late binding through Item; a null value is
   /// passed on as it is, and every failure is logged and swallowed, whatever its exception type.
   /// </summary>
   public static void SetBuiltInDocumentProperty(Document doc, WdBuiltInProperty propertyName, string propertyValue)
   {
      object buildinsObject = null;

      try
      {
         buildinsObject = doc.BuiltInDocumentProperties;
         var result = buildinsObject.GetType().InvokeMember("Item", BindingFlags.SetProperty, null, buildinsObject, new object[] { propertyName, propertyValue });
      }
      catch (MissingFieldException e)
      {
         Office.LogError("SetBuiltInDocumentProperty", e);
      }
      catch (TargetException e)
      {
         Office.LogError("SetBuiltInDocumentProperty", e);
      }
      catch (Exception e)
      {
         Office.LogError("SetBuiltInDocumentProperty", e);
      }
   }

   /// <summary>
   /// Workbook counterpart; here a null value returns before the workbook is touched, and the
   /// WdBuiltInProperty value serves as the Item index.
   /// </summary>
   public static void SetBuiltInDocumentProperty(Workbook wb, WdBuiltInProperty propertyName, string propertyValue)
   {
      object buildinsObject = null;

      if (propertyValue == null)
         return;

      try
      {
         buildinsObject = wb.BuiltinDocumentProperties;
         var result = buildinsObject.GetType().InvokeMember("Item", BindingFlags.SetProperty, null, buildinsObject, new object[] { propertyName, propertyValue });
      }
      catch (MissingFieldException e)
      {
         Office.LogError("SetBuiltInDocumentProperty", e);
      }
      catch (TargetException e)
      {
         Office.LogError("SetBuiltInDocumentProperty", e);
      }
      catch (Exception e)
      {
         Office.LogError("SetBuiltInDocumentProperty", e);
      }
   }

   /// <summary>
   /// Reads a built-in property through Item and then Value; returns "" when the value is null or
   /// cannot be read, so callers never receive null.
   /// </summary>
   public static string GetBuiltInDocumentProperty(Document doc, WdBuiltInProperty propertyName)
   {
      object buildinsObject = null;
      object propertyObj = null;
      object propertyValObj = null;

      try
      {
         buildinsObject = doc.BuiltInDocumentProperties;
         propertyObj = buildinsObject.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, buildinsObject, new object[] { propertyName });
         propertyValObj = propertyObj.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, propertyObj, new object[] { });
      }
      catch (MissingFieldException e)
      {
         Office.LogError("GetBuiltInDocumentProperty", e);
      }
      catch (TargetException e)
      {
         Office.LogError("GetBuiltInDocumentProperty", e);
      }
      catch (Exception e)
      {
         Office.LogError("GetBuiltInDocumentProperty", e);
      }
      if (propertyValObj != null)
         return propertyValObj.ToString();
      return "";
   }


   /// <summary>
   /// Workbook counterpart with the same "" result for missing or unreadable values.
   /// </summary>
   public static string GetBuiltInDocumentProperty(Workbook wb, WdBuiltInProperty propertyName)
   {
      object buildinsObject = null;
      object propertyObj = null;
      object propertyValObj = null;

      try
      {
         buildinsObject = wb.BuiltinDocumentProperties;
         propertyObj = buildinsObject.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, buildinsObject, new object[] { propertyName });
         propertyValObj = propertyObj.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, propertyObj, new object[] { });
      }
      catch (MissingFieldException e)
      {
         Office.LogError("GetBuiltInDocumentProperty", e);
      }
      catch (TargetException e)
      {
         Office.LogError("GetBuiltInDocumentProperty", e);
      }
      catch (Exception e)
      {
         Office.LogError("GetBuiltInDocumentProperty", e);
      }
      if (propertyValObj != null)
         return propertyValObj.ToString();
      return "";
   }

   /// <summary>
   /// Copies author, comments, keywords, subject and title from docInfo into doc's built-in
   /// properties and returns the same doc; each write fails on its own without stopping the others.
   /// </summary>
   public static Document SetBuiltInDocumentProperties(Document doc, DocumentInfo docInfo)
   {
      SetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyAuthor, docInfo.Author);
      SetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyComments, docInfo.Description);
      SetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyKeywords, docInfo.Keywords);
      SetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertySubject, docInfo.Theme);
      SetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyComments, docInfo.Description);
      SetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyTitle, docInfo.Title);
      return doc;
   }

   /// <summary>
   /// Workbook version; a null docInfo field skips that property instead of writing it.
   /// </summary>
   public static Workbook SetBuiltInDocumentProperties(Workbook wb, DocumentInfo docInfo)
   {
      SetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyAuthor, docInfo.Author);
      SetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyComments, docInfo.Description);
      SetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyKeywords, docInfo.Keywords);
      SetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertySubject, docInfo.Theme);
      SetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyComments, docInfo.Description);
      SetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyTitle, docInfo.Title);
      return wb;
   }

   /// <summary>
   /// Fills docInfo from doc's built-in properties; unreadable ones become "", replacing what
   /// docInfo held.
   /// </summary>
   public static DocumentInfo GetBuiltInDocumentProperties(DocumentInfo docInfo, Document doc)
   {
      docInfo.Author = GetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyAuthor);
      docInfo.Description = GetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyComments);
      docInfo.Keywords = GetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyKeywords);
      docInfo.Theme = GetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertySubject);
      docInfo.Description = GetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyComments);
      docInfo.Title = GetBuiltInDocumentProperty(doc, WdBuiltInProperty.wdPropertyTitle);
      return docInfo;
   }

   /// <summary>
   /// Workbook version with the same "" for unreadable properties.
   /// </summary>
   public static DocumentInfo GetBuiltInDocumentProperties(DocumentInfo docInfo, Workbook wb)
   {
      docInfo.Author = GetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyAuthor);
      docInfo.Description = GetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyComments);
      docInfo.Keywords = GetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyKeywords);
      docInfo.Theme = GetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertySubject);
      docInfo.Description = GetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyComments);
      docInfo.Title = GetBuiltInDocumentProperty(wb, WdBuiltInProperty.wdPropertyTitle);
      return docInfo;
   }

   /// <summary>
   /// Opens an existing document for editing. The Word copy comes from docInfo.Binary or a blank
   /// file through GetLocalCopyPath, is opened in Word, receives docInfo's metadata when writable
   /// and is saved back to the same path; the result is an MSOAppObject carrying that path. In
   /// Excel mode a new workbook is added and filled from selection data. Errors are logged and
   /// rethrown.
   /// </summary>
   public override AppObject EditDocument(DocumentInfo docInfo)
   {
      var appObj = base.EditDocument(docInfo);
      Log("Start MSOAppInfo.EditDocument...");

      var fullsizeLocalCopyPath = GetLocalCopyPath(docInfo, null);
      // An Office Word document without a local copy returns null at once; other types continue
      // and skip the Word steps when the path is null.
      if (fullsizeLocalCopyPath == null && DocumentInfo.DOCTYPE_MSO_WORD == docInfo.DocumentType)
         return null;

      // Office Excel documents are not opened from the copy here; the EXCEL branch below adds a
      // new empty workbook instead.
      if (docInfo.DocumentType == DocumentInfo.DOCTYPE_MSO_EXCEL)
         fullsizeLocalCopyPath = null;

      // OpenDocument files are always opened read-only, which also skips the metadata and SaveAs2
      // steps below.
      if (docInfo.DocumentType == OfficeInfo.DOCTYPE_WORD || docInfo.DocumentType == OfficeInfo.DOCTYPE_EXCEL)
         docInfo.ReadOnly = true;
      Document doc = null;
      try
      {
         if (fullsizeLocalCopyPath != null)
         {
            var documents = MSOOfficeInfo.WordApp.Documents;
            // Word opens the copy with repair on, without conversion or encoding dialogs, and
            // read-only as docInfo.ReadOnly says.
            object optFilePath = fullsizeLocalCopyPath;
            object optConfirmConversions = false;
            object optReadOnly = docInfo.ReadOnly;
            object optAddToRecentFiles = false;
            object optPasswordDocument = Missing.Value;
            object optPasswordTemplate = Missing.Value;
            object optRevert = Missing.Value;
            object optWritePasswordDocument = Missing.Value;
            object optWritePasswordTemplate = Missing.Value;
            object optFormat = Missing.Value;
            object optEncoding = false;
            object optVisible = Missing.Value;
            object optOpenAndRepair = true;
            object optDocumentDirection = Missing.Value;
            object optNoEncodingDialog = true;
            object optXMLTransform = Missing.Value;
            doc = documents.Open(ref optFilePath, ref optConfirmConversions, ref optReadOnly,
               ref optAddToRecentFiles,
               ref optPasswordDocument,
               ref optPasswordTemplate,
               ref optRevert,
               ref optWritePasswordDocument,
               ref optWritePasswordTemplate,
               ref optFormat,
               ref optEncoding,
               ref optVisible,
               ref optOpenAndRepair,
               ref optDocumentDirection,
               ref optNoEncodingDialog,
               ref optXMLTransform
            );
            MSOOfficeInfo.WordApp.Visible = true;
            // Raises the first WinWord process's window and then activates the opened document.
            SetForegroundWindow(System.Diagnostics.Process.GetProcessesByName("WinWord")[0].MainWindowHandle.ToInt32());
            ((_Document)doc).Activate();
         }
         Workbook workbook = null;
         // Word mode needs nothing more here; Excel mode always adds a blank workbook, independent
         // of any Word copy.
         switch (AType)
         {
            case WORD:
            {
               break;
            }
            case EXCEL:
            {
               workbook = MSOOfficeInfo.ExcelApp.Workbooks.Add(Missing.Value);
               MSOOfficeInfo.ExcelApp.Visible = true;
               // ExcelApp.Hwnd is Excel's main window handle, so no process lookup is needed.
               SetForegroundWindow(MSOOfficeInfo.ExcelApp.Hwnd);
               break;
            }
         }

         // Writable documents get docInfo's metadata: Word properties for Office Word documents,
         // workbook properties for every other type.
         if (!docInfo.ReadOnly)
         {
            if (docInfo.DocumentType == OfficeInfo.DOCTYPE_MSO_WORD)
               doc = SetBuiltInDocumentProperties(doc, docInfo);
            else
               workbook = SetBuiltInDocumentProperties(workbook, docInfo);
         }
         else
         {
            // Read-only documents are marked in Word's window caption instead.
            if (docInfo.DocumentType == OfficeInfo.DOCTYPE_WORD)
               MSOOfficeInfo.WordApp.ActiveWindow.Caption = "OpenOffice-Dokument (nur lesend geöffnet): " +
                  docInfo.Title;
            else if (docInfo.DocumentType == OfficeInfo.DOCTYPE_MSO_WORD)
               MSOOfficeInfo.WordApp.ActiveWindow.Caption = "Nur lesend/nicht speicherbar geöffnet: " + docInfo.Title;
         }

         switch (AType)
         {
            case WORD:
            {
               // SaveAs2 to the copy's own path writes the new metadata into the file. If saving
               // fails, the document is marked saved so Word does not ask on closing, and the
               // caption is set to the title.
               if (fullsizeLocalCopyPath != null && !docInfo.ReadOnly)
               {
                  object optFileName = fullsizeLocalCopyPath;
                  object optFileFormat = Missing.Value;
                  object optLockComments = Missing.Value;
                  object optPassword = Missing.Value;
                  object optAddToRecentFiles = false;
                  object optWritePassword = Missing.Value;
                  object optReadOnlyRecommended = Missing.Value;
                  object optEmbedTrueTypeFonts = Missing.Value;
                  object optSaveNativePictureFormat = Missing.Value;
                  object optSaveFormsData = Missing.Value;
                  object optSaveAsAOCELetter = Missing.Value;
                  object optEncoding = Missing.Value;
                  object optInsertLineBreaks = Missing.Value;
                  object optAllowSubstitutions = Missing.Value;
                  object optLineEnding = Missing.Value;
                  object optAddBiDiMarks = Missing.Value;
                  object optCompatibilityMode = Missing.Value;
                  Log("EditDocument, SaveAs2: " + optFileName);
                  try
                  {
                     doc.SaveAs2(ref optFileName, ref optFileFormat,
                        ref optLockComments,
                        ref optPassword,
                        ref optAddToRecentFiles,
                        ref optWritePassword,
                        ref optReadOnlyRecommended,
                        ref optEmbedTrueTypeFonts,
                        ref optSaveNativePictureFormat,
                        ref optSaveFormsData,
                        ref optSaveAsAOCELetter,
                        ref optEncoding,
                        ref optInsertLineBreaks,
                        ref optAllowSubstitutions,
                        ref optLineEnding,
                        ref optAddBiDiMarks,
                        ref optCompatibilityMode
                     );
                  }
                  catch (Exception e)
                  {
                     Log("EditDocument; SaveAs2: " + e.Message);
                     doc.Saved = true;
                     MSOOfficeInfo.WordApp.ActiveWindow.Caption = docInfo.Title;
                  }
               }
               // Only a document that was opened is wrapped; otherwise the object from
               // base.EditDocument is returned.
               if (fullsizeLocalCopyPath != null)
               {
                  appObj = new MSOAppObject(doc, docInfo);
                  appObj.FilePath = fullsizeLocalCopyPath;
               }
               break;
            }
            case EXCEL:
            {
               // Excel mode fills the new workbook when docInfo carries selection data.
               if (docInfo.SSheets != null)
                  InsertSelection(docInfo, workbook);
               appObj = new MSOAppObject(workbook, docInfo);
               break;
            }
         }
      }
      catch (Exception e)
      {
         Log("MSOAppInfo.EditDocument: " + e.Message);
         // The exception is rethrown after logging, while CreateDocument only logs.
         throw e;
      }

      Log("MSOAppInfo.EditDocument returns...");
      return appObj;
   }

   /**
    * @param docInfo
    * @return
    * @see #CreateDocument(NordeLor.DocumentInfo, NordeLor.TemplateInfo)
    */
   public override AppObject CreateDocument(DocumentInfo docInfo)
   {
      // Creates a document without a template; see the two-argument overload.
      return CreateDocument(docInfo, null);
   }

   /// <summary>
   /// Writes the merge data file for searchID: a header line of variable names and one record line
   /// of their values, each field in double quotes with inner quotes doubled, separated by ';' and
   /// ended by CRLF. Names also lose every '.', matching the codes PrepareMailMerge rewrites.
   /// Example: Kunde.Name = Max and Ort = Bonn give "KundeName";"Ort" and then "Max";"Bonn".
   /// Returns false after logging when writing fails; the stream is closed in every case.
   /// </summary>
   public bool PrepareDataSource(UserVariable[] userVariables, long searchID)
   {
      // useDBF is fixed to false, so the file is always recreated and the header line always
      // written.
      var useDBF = false;
      var filename = OfficeInfo.CreateTextDSFilename(searchID);
      FileStream fos = null;
      try
      {
         fos = new FileStream(filename,
            useDBF
               ? FileMode.Append
               : FileMode.Create);
         // TextFieldParser in DoMailMerge reads this file.
         var utf8 = Encoding.GetEncoding("utf-8");
         // GetBytes emits no byte-order mark, so the file holds plain UTF-8 bytes from its first
         // character.
         byte[] strBytes = null;
         // With no variables both loops are skipped, an empty file remains and true is still
         // returned.
         var cntVars = userVariables == null ? 0 : userVariables.Length;
         if (!useDBF)
         {
            for (var i = 0; i < cntVars; i++)
            {
               var name = userVariables[i].GetName();
               name = name.Replace("\"", "\"\"");
               name = name.Replace(".", "");
               strBytes = utf8.GetBytes("\"" + name + "\"");
               fos.Write(strBytes, 0, strBytes.Length);
               if (i < cntVars - 1)
               {
                  strBytes = utf8.GetBytes(";");
                  fos.Write(strBytes, 0, strBytes.Length);
               }
               else
               {
                  strBytes = utf8.GetBytes("\r\n");
                  fos.Write(strBytes, 0, strBytes.Length);
               }
            }
         }
         for (var i = 0; i < cntVars; i++)
         {
            // A null value is written as an empty quoted field, so the record keeps one field per
            // header.
            strBytes = utf8.GetBytes("\"" + (userVariables[i].GetValue() ?? "").Replace("\"", "\"\"") + "\"");
            fos.Write(strBytes, 0, strBytes.Length);
            if (i < cntVars - 1)
            {
               strBytes = utf8.GetBytes(";");
               fos.Write(strBytes, 0, strBytes.Length);
            }
            else
            {
               strBytes = utf8.GetBytes("\r\n");
               fos.Write(strBytes, 0, strBytes.Length);
            }
         }

         return true;
      }
      catch (Exception e)
      {
         Office.LogError("OfficeInfo.PrepareDataSource", e);
         return false;
      }
      finally
      {
         // Close failures are logged here, so they cannot replace the method's return value.
         if (fos != null)
            try
            {
               fos.Close();
            }
            catch (Exception x)
            {
               Office.LogError("OfficeInfo.PrepareDataSource", x);
            }
      }
   }

   /// <summary>
   /// Creates a document, optionally from a template. Word documents are opened from a local copy,
   /// given docInfo's metadata and saved; user variables without selection data then pass through
   /// PrepareDataSource, InsertDocSelection and DoMailMerge, and the merged result is saved and
   /// returned. Excel documents start from the template copy or a new workbook and are filled from
   /// selection data or from variables naming cells. Errors are logged and the object held so far
   /// is returned.
   /// </summary>
   public override AppObject CreateDocument(DocumentInfo docInfo, NordeLor.TemplateInfo templInfo)
   {
      var appObj = base.CreateDocument(docInfo, templInfo);
      Log("Start MSOAppInfo.CreateDocument...");

      // OpenDocument Word templates with content are refused for every non-Excel document with
      // OfficeUnsupportedFormatException, before any file is written.
      if (docInfo.DocumentType != DocumentInfo.DOCTYPE_MSO_EXCEL &&
          docInfo.DocumentType != DocumentInfo.DOCTYPE_EXCEL)
         if (templInfo != null && templInfo.DocumentType == OfficeInfo.DOCTYPE_WORD &&
             templInfo.Binary != null && templInfo.Binary.Length > 0)
         {
            Log("MSOAppInfo.CreateDocument returns with exception...");
            throw new OfficeUnsupportedFormatException(
               "Unsupported template format (CreateDocument)");
         }

      var fullsizeLocalCopyPath = GetLocalCopyPath(docInfo, templInfo);
      // Excel documents without template bytes start from a new workbook rather than from the
      // blank copy.
      if (templInfo == null || templInfo.Binary == null || templInfo.Binary.Length == 0)
         if (docInfo.DocumentType == OfficeInfo.DOCTYPE_EXCEL ||
             docInfo.DocumentType ==
             DocumentInfo.DOCTYPE_MSO_EXCEL)
            fullsizeLocalCopyPath = null;

      // These two flags choose the Word path below: variables alone lead to a saveable merge,
      // variables together with selection data to a merge that is not saved.
      var blnSSheetsIns = docInfo.SSheets != null && docInfo.SSheets.Length != 0;
      var blnUserVarsIns = docInfo.UserVariables != null && docInfo.UserVariables.Length != 0;
      Document doc = null;
      Workbook workbook = null;
      try
      {
         if (fullsizeLocalCopyPath != null)
         {
            if (DocumentInfo.DOCTYPE_WORD == docInfo.DocumentType ||
                DocumentInfo.DOCTYPE_MSO_WORD == docInfo.DocumentType)
            {
               var documents = MSOOfficeInfo.WordApp.Documents;
               object optFilePath = fullsizeLocalCopyPath;
               object optConfirmConversions = false;
               object optReadOnly = docInfo.ReadOnly;
               object optAddToRecentFiles = false;
               object optPasswordDocument = Missing.Value;
               object optPasswordTemplate = Missing.Value;
               object optRevert = Missing.Value;
               object optWritePasswordDocument = Missing.Value;
               object optWritePasswordTemplate = Missing.Value;
               object optFormat = Missing.Value;
               object optEncoding = false;
               object optVisible = Missing.Value;
               object optOpenAndRepair = true;
               object optDocumentDirection = Missing.Value;
               object optNoEncodingDialog = true;
               object optXMLTransform = Missing.Value;
               doc = documents.Open(ref optFilePath, ref optConfirmConversions, ref optReadOnly,
                  ref optAddToRecentFiles,
                  ref optPasswordDocument,
                  ref optPasswordTemplate,
                  ref optRevert,
                  ref optWritePasswordDocument,
                  ref optWritePasswordTemplate,
                  ref optFormat,
                  ref optEncoding,
                  ref optVisible,
                  ref optOpenAndRepair,
                  ref optDocumentDirection,
                  ref optNoEncodingDialog,
                  ref optXMLTransform
               );
            }
            else if (DocumentInfo.DOCTYPE_EXCEL == docInfo.DocumentType ||
                     DocumentInfo.DOCTYPE_MSO_EXCEL == docInfo.DocumentType)
            {
               var b_sSheets = docInfo.SSheets != null && docInfo.SSheets.Length > 0;
               var workbooks = MSOOfficeInfo.ExcelApp.Workbooks;
               string filename = fullsizeLocalCopyPath;
               object missing = Missing.Value;
               object readonl = docInfo.ReadOnly;
               object mi2 = Missing.Value;
               object mi3 = Missing.Value;
               object mi4 = Missing.Value;
               object mi5 = Missing.Value;
               object mi6 = Missing.Value;
               object mi7 = Missing.Value;
               object mi8 = Missing.Value;
               object mi9 = Missing.Value;
               object mi10 = Missing.Value;
               object mi11 = Missing.Value;
               object mi12 = Missing.Value;
               object mi13 = Missing.Value;
               object mi14 = Missing.Value;
               // Workbooks.Open takes its arguments by position: file name, UpdateLinks, ReadOnly,
               // then the remaining optional ones, all passed as Missing.
               workbook = workbooks.Open(filename, mi2, readonl, mi4, mi5, mi6, mi7, mi8, mi9, mi10, mi11, mi12, mi13, mi14, mi3);
               MSOOfficeInfo.ExcelApp.Visible = true;
               SetForegroundWindow(MSOOfficeInfo.ExcelApp.Hwnd);
            }
         }
         else if (DocumentInfo.DOCTYPE_EXCEL == docInfo.DocumentType ||
                  DocumentInfo.DOCTYPE_MSO_EXCEL == docInfo.DocumentType)
         {
            // No copy for an Excel document: a new empty workbook is used instead.
            workbook = MSOOfficeInfo.ExcelApp.Workbooks.Add(Missing.Value);
            MSOOfficeInfo.ExcelApp.Visible = true;
            SetForegroundWindow(MSOOfficeInfo.ExcelApp.Hwnd);
         }

         if (AType == WORD || AType == EXCEL)
         {
            if (AType == WORD)
            {
               // Metadata is set before saving, so SaveAs2 writes it into the copy.
               doc = SetBuiltInDocumentProperties(doc, docInfo);

               if (fullsizeLocalCopyPath != null)
               {
                  object optFileName = fullsizeLocalCopyPath;
                  object optFileFormat = Missing.Value;
                  object optLockComments = Missing.Value;
                  object optPassword = Missing.Value;
                  object optAddToRecentFiles = false;
                  object optWritePassword = Missing.Value;
                  object optReadOnlyRecommended = Missing.Value;
                  object optEmbedTrueTypeFonts = Missing.Value;
                  object optSaveNativePictureFormat = Missing.Value;
                  object optSaveFormsData = Missing.Value;
                  object optSaveAsAOCELetter = Missing.Value;
                  object optEncoding = Missing.Value;
                  object optInsertLineBreaks = Missing.Value;
                  object optAllowSubstitutions = Missing.Value;
                  object optLineEnding = Missing.Value;
                  object optAddBiDiMarks = Missing.Value;
                  object optCompatibilityMode = Missing.Value;
                  Log("CreateDocument; SaveAs2: " + optFileName);
                  try
                  {
                     doc.SaveAs2(ref optFileName, ref optFileFormat,
                        ref optLockComments,
                        ref optPassword,
                        ref optAddToRecentFiles,
                        ref optWritePassword,
                        ref optReadOnlyRecommended,
                        ref optEmbedTrueTypeFonts,
                        ref optSaveNativePictureFormat,
                        ref optSaveFormsData,
                        ref optSaveAsAOCELetter,
                        ref optEncoding,
                        ref optInsertLineBreaks,
                        ref optAllowSubstitutions,
                        ref optLineEnding,
                        ref optAddBiDiMarks,
                        ref optCompatibilityMode
                     );
                  }
                  catch (Exception e)
                  {
                     Log("CreateDocument; SaveAs2: " + e.Message);
                  }

                  // Saved = false flags the document as changed, so Word asks to save it when it
                  // is closed.
                  doc.Saved = false;
               }

               DataSource ds = null;
               Document newDoc = null;

               // Data selection seems to be a part of this MSO IN app. Text replacement function
               if (!blnSSheetsIns & blnUserVarsIns)
               {
                  // The same ticks value goes to PrepareDataSource and InsertDocSelection, tying
                  // the data file to the data source created for it.
                  var pmg = DateTime.Now.Ticks;
                  if (PrepareDataSource(docInfo.UserVariables, pmg))
                  {
                     ds = InsertDocSelection(docInfo.UserVariables, doc, pmg);
                     if (ds != null)
                     {
                        // For templates of realisation "DEFINO" the title's "Einzeldruck" becomes
                        // "Finanzkonzept", in step with the path rename in DoMailMerge.
                        if ("DEFINO".Equals(templInfo.DocumentRealisation))
                           docInfo.Title = docInfo.Title.Replace("Einzeldruck", "Finanzkonzept");


                        // saveable true: DoMailMerge returns the path for the merge result, or
                        // null after printing or an error.
                        fullsizeLocalCopyPath = DoMailMerge(docInfo, ds, fullsizeLocalCopyPath, doc, out newDoc, true);

                        // The merge result receives docInfo's metadata, including the possibly
                        // renamed title.
                        newDoc = SetBuiltInDocumentProperties(newDoc, docInfo);

                        if (fullsizeLocalCopyPath != null)
                        {
                           object optFileName2 = fullsizeLocalCopyPath;
                           object optFileFormat2 = Missing.Value;
                           object optLockComments2 = Missing.Value;
                           object optPassword2 = Missing.Value;
                           object optAddToRecentFiles2 = false;
                           object optWritePassword2 = Missing.Value;
                           object optReadOnlyRecommended2 = Missing.Value;
                           object optEmbedTrueTypeFonts2 = Missing.Value;
                           object optSaveNativePictureFormat2 = Missing.Value;
                           object optSaveFormsData2 = Missing.Value;
                           object optSaveAsAOCELetter2 = Missing.Value;
                           object optEncoding2 = Missing.Value;
                           object optInsertLineBreaks2 = Missing.Value;
                           object optAllowSubstitutions2 = Missing.Value;
                           object optLineEnding2 = Missing.Value;
                           object optAddBiDiMarks2 = Missing.Value;
                           object optCompatibilityMode2 = Missing.Value;
                           Log("CreateDocument; SaveAs2: " + optFileName2);
                           try
                           {
                              newDoc.SaveAs2(ref optFileName2, ref optFileFormat2,
                                 ref optLockComments2,
                                 ref optPassword2,
                                 ref optAddToRecentFiles2,
                                 ref optWritePassword2,
                                 ref optReadOnlyRecommended2,
                                 ref optEmbedTrueTypeFonts2,
                                 ref optSaveNativePictureFormat2,
                                 ref optSaveFormsData2,
                                 ref optSaveAsAOCELetter2,
                                 ref optEncoding2,
                                 ref optInsertLineBreaks2,
                                 ref optAllowSubstitutions2,
                                 ref optLineEnding2,
                                 ref optAddBiDiMarks2,
                                 ref optCompatibilityMode2
                              );
                           }
                           catch (Exception e)
                           {
                              Log("CreateDocument; SaveAs2: " + e.Message);
                           }

                           // The merged document stays flagged as changed after SaveAs2.
                           newDoc.Saved = false;
                        }
                     }
                  }
               }

               // With selection data the merge is not saveable, so DoMailMerge returns null, the
               // path becomes null and below only ds is closed; the title gets a trailing "0".
               if (blnSSheetsIns & blnUserVarsIns)
               {
                  ds = InsertDocSelection(docInfo, doc);
                  if (ds != null)
                  {
                     fullsizeLocalCopyPath = DoMailMerge(docInfo, ds, fullsizeLocalCopyPath, doc, out newDoc, false);
                     docInfo.Title += "0";
                  }
               }

               if (fullsizeLocalCopyPath != null)
               {
                  // Wraps the merge result when there is one, else the opened copy, and keeps ds
                  // in the object.
                  appObj = new MSOAppObject(newDoc ?? doc, docInfo);
                  appObj.FilePath = fullsizeLocalCopyPath;
                  appObj.DS = ds;
                  // Without selection data, Word is shown and the merged or original document is
                  // brought to the front.
                  if (!blnSSheetsIns)
                  {
                     MSOOfficeInfo.WordApp.Visible = true;
                     SetForegroundWindow(System.Diagnostics.Process.GetProcessesByName("WinWord")[0].MainWindowHandle
                        .ToInt32());
                     if (newDoc == null)
                        (doc as _Document).Activate();
                     else
                        newDoc.Activate();
                  }
               }
               else if (ds != null)
               {
                  ds.Close();
               }
            }
            else if (AType == EXCEL)
            {
               workbook = SetBuiltInDocumentProperties(workbook, docInfo);

               // Selection data takes precedence over user variables for Excel.
               if (docInfo.SSheets != null)
               {
                  InsertSelection(docInfo, workbook);
               }
               else if (blnUserVarsIns)
               {
                  // User variables fill cells: a "SheetName" variable selects a worksheet by name,
                  // and each later variable names a cell, optionally with "!format", whose value
                  // goes in as currency. Example: SheetName = Daten, then B3!#,##0.00 = 1234.5
                  // writes 1234.5 to B3 of Daten with that format. A cell variable before any
                  // sheet was found ends the loop; a failed sheet lookup is logged and keeps the
                  // sheet chosen before.
                  Worksheet worksheet = null;

                  foreach (var uVar in docInfo.UserVariables)
                  {
                     if ("SheetName".Equals(uVar.GetName()))
                     {
                        try
                        {
                           worksheet = (Worksheet)workbook.Worksheets[uVar.GetValue()];
                        }
                        catch (Exception e)
                        {
                           Office.LogError("Worksheet nicht gefunden.", e);
                        }
                     }
                     else if (worksheet == null)
                     {
                        break;
                     }
                     else
                     {
                        try
                        {
                           // Values go in as currency, so their commas are dropped unless the
                           // address carries a number format.
                           InsertIntoCell(uVar.GetName(), uVar.GetValue(), XMLTable.COLTYPE_CURRENCY, worksheet);
                        }
                        catch (Exception e)
                        {
                           Office.LogError("Konnte Wert " + uVar.GetValue() + " nicht in Spalte " + uVar.GetName() +
                                           " einfügen.", e);
                        }
                     }
                  }
               }
               appObj = new MSOAppObject(workbook, docInfo);
            }
         }
      }
      catch (Exception e)
      {
         // Errors are logged and not rethrown; the caller receives whatever appObj held at that
         // point.
         Log("MSOAppInfo.CreateDocument: " + e.Message);
      }
      Log("MSOAppInfo.CreateDocument returns...");
      return appObj;
   }
   // -------------------------------------- Templates -----------------------------------

   public override AppObject EditTemplate(TemplateInfo templInfo)
   {
      // Template counterpart of EditDocument with the same steps: the copy comes from templInfo's
      // own bytes in a "templ" folder, OpenDocument templates open read-only, writable Word
      // templates get metadata and are saved back, and Excel mode adds and fills a new workbook.
      // Errors are logged and rethrown.
      var appObj = base.EditTemplate(templInfo);
      Log("Start MSOAppInfo.EditTemplate...");

      // No base template is passed, so the copy is templInfo's bytes or a blank file, with the
      // document extension since isTemplate is not set.
      var fullsizeLocalCopyPath = GetLocalCopyPath(templInfo, null);
      if (fullsizeLocalCopyPath == null && DocumentInfo.DOCTYPE_MSO_WORD == templInfo.DocumentType)
         return null;

      if (templInfo.DocumentType == DocumentInfo.DOCTYPE_MSO_EXCEL)
         fullsizeLocalCopyPath = null;

      if (templInfo.DocumentType == OfficeInfo.DOCTYPE_WORD || templInfo.DocumentType == OfficeInfo.DOCTYPE_EXCEL)
         templInfo.ReadOnly = true;
      Document doc = null;
      try
      {
         if (fullsizeLocalCopyPath != null)
         {
            var documents = MSOOfficeInfo.WordApp.Documents;
            object optFilePath = fullsizeLocalCopyPath;
            object optConfirmConversions = false;
            object optReadOnly = templInfo.ReadOnly;
            object optAddToRecentFiles = false;
            object optPasswordDocument = Missing.Value;
            object optPasswordTemplate = Missing.Value;
            object optRevert = Missing.Value;
            object optWritePasswordDocument = Missing.Value;
            object optWritePasswordTemplate = Missing.Value;
            object optFormat = Missing.Value;
            object optEncoding = false;
            object optVisible = Missing.Value;
            object optOpenAndRepair = true;
            object optDocumentDirection = Missing.Value;
            object optNoEncodingDialog = true;
            object optXMLTransform = Missing.Value;
            doc = documents.Open(ref optFilePath, ref optConfirmConversions, ref optReadOnly,
               ref optAddToRecentFiles,
               ref optPasswordDocument,
               ref optPasswordTemplate,
               ref optRevert,
               ref optWritePasswordDocument,
               ref optWritePasswordTemplate,
               ref optFormat,
               ref optEncoding,
               ref optVisible,
               ref optOpenAndRepair,
               ref optDocumentDirection,
               ref optNoEncodingDialog,
               ref optXMLTransform
            );
            MSOOfficeInfo.WordApp.Visible = true;
            SetForegroundWindow(System.Diagnostics.Process.GetProcessesByName("WinWord")[0].MainWindowHandle.ToInt32());
            ((_Document)doc).Activate();
         }
         Workbook workbook = null;
         switch (AType)
         {
            case WORD:
            {
               break;
            }
            case EXCEL:
            {
               workbook = MSOOfficeInfo.ExcelApp.Workbooks.Add(Missing.Value);
               MSOOfficeInfo.ExcelApp.Visible = true;
               SetForegroundWindow(MSOOfficeInfo.ExcelApp.Hwnd);
               break;
            }
         }

         if (!templInfo.ReadOnly)
         {
            if (templInfo.DocumentType == OfficeInfo.DOCTYPE_MSO_WORD)
               doc = SetBuiltInDocumentProperties(doc, templInfo);
            else
               workbook = SetBuiltInDocumentProperties(workbook, templInfo);
         }
         else
         {
            // Read-only templates are marked in the caption, OpenDocument templates with their own
            // wording.
            if (templInfo.DocumentType == OfficeInfo.DOCTYPE_WORD)
               MSOOfficeInfo.WordApp.ActiveWindow.Caption = "OpenOffice-Vorlage (nur lesend geöffnet): " +
                  templInfo.Title;
            else if (templInfo.DocumentType == OfficeInfo.DOCTYPE_MSO_WORD)
               MSOOfficeInfo.WordApp.ActiveWindow.Caption = "Nur lesend/nicht speicherbar geöffnet: " +
                  templInfo.Title;
         }

         switch (AType)
         {
            case WORD:
            {
               if (fullsizeLocalCopyPath != null && !templInfo.ReadOnly)
               {
                  object optFileName = fullsizeLocalCopyPath;
                  object optFileFormat = Missing.Value;
                  object optLockComments = Missing.Value;
                  object optPassword = Missing.Value;
                  object optAddToRecentFiles = false;
                  object optWritePassword = Missing.Value;
                  object optReadOnlyRecommended = Missing.Value;
                  object optEmbedTrueTypeFonts = Missing.Value;
                  object optSaveNativePictureFormat = Missing.Value;
                  object optSaveFormsData = Missing.Value;
                  object optSaveAsAOCELetter = Missing.Value;
                  object optEncoding = Missing.Value;
                  object optInsertLineBreaks = Missing.Value;
                  object optAllowSubstitutions = Missing.Value;
                  object optLineEnding = Missing.Value;
                  object optAddBiDiMarks = Missing.Value;
                  object optCompatibilityMode = Missing.Value;
                  Log("EditTemplate; SaveAs2: " + optFileName);
                  try
                  {
                     doc.SaveAs2(ref optFileName, ref optFileFormat,
                        ref optLockComments,
                        ref optPassword,
                        ref optAddToRecentFiles,
                        ref optWritePassword,
                        ref optReadOnlyRecommended,
                        ref optEmbedTrueTypeFonts,
                        ref optSaveNativePictureFormat,
                        ref optSaveFormsData,
                        ref optSaveAsAOCELetter,
                        ref optEncoding,
                        ref optInsertLineBreaks,
                        ref optAllowSubstitutions,
                        ref optLineEnding,
                        ref optAddBiDiMarks,
                        ref optCompatibilityMode
                     );
                  }
                  catch (Exception e)
                  {
                     Log("EditTemplate; SaveAs2: " + e.Message);
                     doc.Saved = true;
                     MSOOfficeInfo.WordApp.ActiveWindow.Caption = templInfo.Title;
                  }
               }
               if (fullsizeLocalCopyPath != null)
               {
                  appObj = new MSOAppObject(doc, templInfo);
                  appObj.FilePath = fullsizeLocalCopyPath;
               }
               break;
            }
            case EXCEL:
            {
               if (templInfo.SSheets != null)
                  InsertSelection(templInfo, workbook);
               appObj = new MSOAppObject(workbook, templInfo);
               break;
            }
         }
      }
      catch (Exception e)
      {
         Log("MSOAppInfo.EditTemplate: " + e.Message);
         throw e;
      }

      Log("MSOAppInfo.EditTemplate returns...");
      return appObj;
   }

   public override AppObject CreateTemplate(TemplateInfo templInfo)
   {
      // Creates a template with no base template.
      return CreateTemplate(templInfo, null);
   }

   public override AppObject CreateTemplate(TemplateInfo templInfo, TemplateInfo templTemplInfo)
   {
      // Creates a template, optionally from another template. Whenever GetLocalCopyPath yields a
      // copy it is opened writable in Word, given templInfo's metadata and saved with SaveAs2; in
      // Excel mode a new workbook is also added and filled from selection data. Without a copy the
      // method returns null; later errors are logged and the object built so far is returned.
      var appObj = base.CreateTemplate(templInfo, templTemplInfo);
      Log("Start MSOAppInfo.CreateTemplate...");

      // The same OpenDocument check as in CreateDocument, applied to the base template.
      if (templInfo.DocumentType != DocumentInfo.DOCTYPE_MSO_EXCEL &&
          templInfo.DocumentType != DocumentInfo.DOCTYPE_EXCEL)
         if (templTemplInfo != null && templTemplInfo.DocumentType == OfficeInfo.DOCTYPE_WORD &&
             templTemplInfo.Binary.Length > 0)
         {
            Log("MSOAppInfo.CreateTemplate returns with exception...");
            throw new OfficeUnsupportedFormatException(
               "Unsupported template format (OpenDocument)");
         }

      var fullsizeLocalCopyPath = GetLocalCopyPath(templInfo, templTemplInfo);
      // No copy, e.g. a PDF handed to the shell by GetLocalCopyPath, means nothing to open, so
      // null is returned.
      if (fullsizeLocalCopyPath == null)
         return null;
      Document doc = null;
      try
      {
         if (fullsizeLocalCopyPath != null)
         {
            var documents = MSOOfficeInfo.WordApp.Documents;
            object optFilePath = fullsizeLocalCopyPath;
            object optConfirmConversions = false;
            // Templates are always opened writable, whatever templInfo.ReadOnly says.
            object optReadOnly = false;
            object optAddToRecentFiles = false;
            object optPasswordDocument = Missing.Value;
            object optPasswordTemplate = Missing.Value;
            object optRevert = Missing.Value;
            object optWritePasswordDocument = Missing.Value;
            object optWritePasswordTemplate = Missing.Value;
            object optFormat = Missing.Value;
            object optEncoding = false;
            object optVisible = Missing.Value;
            object optOpenAndRepair = true;
            object optDocumentDirection = Missing.Value;
            object optNoEncodingDialog = true;
            object optXMLTransform = Missing.Value;
            doc = documents.Open(ref optFilePath, ref optConfirmConversions, ref optReadOnly,
               ref optAddToRecentFiles,
               ref optPasswordDocument,
               ref optPasswordTemplate,
               ref optRevert,
               ref optWritePasswordDocument,
               ref optWritePasswordTemplate,
               ref optFormat,
               ref optEncoding,
               ref optVisible,
               ref optOpenAndRepair,
               ref optDocumentDirection,
               ref optNoEncodingDialog,
               ref optXMLTransform
            );
            MSOOfficeInfo.WordApp.Visible = true;
            SetForegroundWindow(System.Diagnostics.Process.GetProcessesByName("WinWord")[0].MainWindowHandle.ToInt32());
            ((_Document)doc).Activate();
         }
         Workbook workbook = null;
         // Excel mode adds a new workbook even when the copy is already open in Word.
         if (AType == EXCEL)
         {
            workbook = MSOOfficeInfo.ExcelApp.Workbooks.Add(Missing.Value);
            MSOOfficeInfo.ExcelApp.Visible = true;
            SetForegroundWindow(MSOOfficeInfo.ExcelApp.Hwnd);
         }

         if (AType == WORD || AType == EXCEL)
         {
            if (AType == WORD)
               doc = SetBuiltInDocumentProperties(doc, templInfo);
            else
               workbook = SetBuiltInDocumentProperties(workbook, templInfo);
         }
         switch (AType)
         {
            case WORD:
            {
               var blnSSheetsIns = templInfo.SelVariables != null && templInfo.SelVariables.Length != 0;
               var blnUserVarsIns = templInfo.UserVariables != null &&
                                    templInfo.UserVariables.Length != 0;
               object optFileName = fullsizeLocalCopyPath;
               object optFileFormat = Missing.Value;
               object optLockComments = Missing.Value;
               object optPassword = Missing.Value;
               object optAddToRecentFiles = false;
               object optWritePassword = Missing.Value;
               object optReadOnlyRecommended = Missing.Value;
               object optEmbedTrueTypeFonts = Missing.Value;
               object optSaveNativePictureFormat = Missing.Value;
               object optSaveFormsData = Missing.Value;
               object optSaveAsAOCELetter = Missing.Value;
               // Only this save passes an encoding, ISO 8859-1 (Latin-1), which Word uses when it
               // writes an encoded text format.
               object optEncoding = Microsoft.Office.Core.MsoEncoding.msoEncodingISO88591Latin1;
               object optInsertLineBreaks = Missing.Value;
               object optAllowSubstitutions = Missing.Value;
               object optLineEnding = Missing.Value;
               object optAddBiDiMarks = Missing.Value;
               object optCompatibilityMode = Missing.Value;
               Log("CreateTemplate; SaveAs2: " + optFileName);
               try
               {
                  doc.SaveAs2(ref optFileName, ref optFileFormat,
                     ref optLockComments,
                     ref optPassword,
                     ref optAddToRecentFiles,
                     ref optWritePassword,
                     ref optReadOnlyRecommended,
                     ref optEmbedTrueTypeFonts,
                     ref optSaveNativePictureFormat,
                     ref optSaveFormsData,
                     ref optSaveAsAOCELetter,
                     ref optEncoding,
                     ref optInsertLineBreaks,
                     ref optAllowSubstitutions,
                     ref optLineEnding,
                     ref optAddBiDiMarks,
                     ref optCompatibilityMode
                  );
               }
               catch (Exception e)
               {
                  // A failed save marks the template saved and sets the caption to the title, as
                  // EditTemplate does.
                  Log("CreateTemplate; SaveAs2: " + e.Message);
                  doc.Saved = true;
                  MSOOfficeInfo.WordApp.ActiveWindow.Caption = templInfo.Title;
               }
               // The Word template object always carries the copy's path, because a null path has
               // already returned.
               appObj = new MSOAppObject(doc, templInfo);
               appObj.FilePath = fullsizeLocalCopyPath;
               break;
            }
            case EXCEL:
            {
               // Excel mode fills the new workbook when templInfo carries selection data.
               if (templInfo.SSheets != null)
                  InsertSelection(templInfo, workbook);
               appObj = new MSOAppObject(workbook, templInfo);
               break;
            }
         }
      }
      catch (Exception e)
      {
         // Errors are only logged; the object from base.CreateTemplate or the one built before the
         // error is returned.
         Log("MSOAppInfo.CreateTemplate: " + e.Message);
      }
      Log("MSOAppInfo.CreateTemplate returns...");
      return appObj;
   }
}
}
