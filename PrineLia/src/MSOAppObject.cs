/*
 * Connects a document opened in Word or Excel to a DocEventListener and, for Word, routes the
 * application's save and close events into that listener. AddDocEventListener gives each document
 * a special id (a sum of the character codes in an Excel workbook's name, or a counter value
 * stored in a Word custom property). The shared NativeEventListener reads that property back to
 * find which listener an event belongs to. BeforeClose records the closing document's id, and a
 * later BeforeSave uses it to tell a save on close from a plain save. RemoveDocEventListener
 * undoes the registration, deletes the document's file and folder, and closes the data source.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using NordeLor;

namespace PrineLia
{
    public class MSOAppObject : AppObject
    {
        /// <summary>
        /// Built from the DocumentInfo passed to the constructor, matching its runtime type.
        /// AddDocEventListener reads its DocID.
        /// </summary>
        private DocumentInfo _oldDocumentInfo;

        /// <summary>
        /// One instance shared by every MSOAppObject in the process. The first Word document
        /// registered creates it, and it is set to null again when its last listener is removed.
        /// </summary>
        private static NativeEventListener _nativeEventListener;

        public MSOAppObject() {}

        /// <summary>
        /// A TemplateInfo is rebuilt as a TemplateInfo, so template-specific data is kept. Any
        /// other DocumentInfo is rebuilt as a plain DocumentInfo.
        /// </summary>
        public MSOAppObject(object nativeObject, DocumentInfo documentInfo) : base(nativeObject, documentInfo)
        {
            if(documentInfo is TemplateInfo)
            {
                _oldDocumentInfo = new NordeLor.TemplateInfo((TemplateInfo) documentInfo);
            }
            else
            {
                _oldDocumentInfo = new NordeLor.DocumentInfo(documentInfo);
            }
        }

        /// <summary>
        /// Adds up the UTF-16 code units of the string. For example, "AB" gives 65 + 66 = 131.
        /// Character order does not change the result, so "ab" and "ba" both give 195. A null or
        /// empty string gives 0.
        /// </summary>
        public static int StringToInt(String str)
        {
            int sum = 0;
            if(str != null)
            {
                for(int i = 0; i < str.Length; i++)
                {
                    sum += str[i];
                }
            }
            return sum;
        }

        /// <summary>
        /// Name of the Word custom document property that carries a document's special id.
        /// AddDocEventListener writes it and ListenerSearch reads it.
        /// </summary>
        public const String PROP_SPECIAL_ID = "SpecialId";

        /// <summary>
        /// Each call gives a new id (the first from the clock's millisecond, then counting up), so
        /// no two documents registered in this process share one and ListenerSearch finds each
        /// document's own listener.
        /// </summary>
        private static int _lastSpecialId = DateTime.Now.Millisecond;
        /// <summary>
        /// Interlocked makes concurrent calls each receive a different value. If the clock's
        /// millisecond was 417, the first call returns 418 and the next returns 419.
        /// </summary>
        private int CreateSpecialId()
        {
            return Interlocked.Increment(ref _lastSpecialId);
        }

        /// <summary>
        /// The order matters. Path, doc id and office type are set first, then the special id. Only
        /// Word documents are handed to the native listener, and only after they have a special id.
        /// </summary>
        public override void AddDocEventListener(OfficeInfo officeInfo, DocEventListener docEventListener)
        {
            base.AddDocEventListener(officeInfo, docEventListener);
            docEventListener.SetPath(FilePath);
            docEventListener.SetDocID(_oldDocumentInfo.DocID);
            Office.Log("MS Word: Server document ID (docid/officedoc; tplid/officetempl): " + docEventListener.GetDocID());
            docEventListener.SetOfficeType((int)OfficeType.MSOFFICE);

            int specialId = -1;
            // For a workbook the id is derived from its name, so two workbooks with names of equal
            // character sum get the same id.
            if(_nativeObject is Microsoft.Office.Interop.Excel.Workbook)
            {
                specialId = MSOAppObject.StringToInt(((Microsoft.Office.Interop.Excel.Workbook) _nativeObject).Name);
                Office.Log("Workbook ID: " + specialId);
            }
            else if(_nativeObject is Microsoft.Office.Interop.Word.Document)
            {
                // Each Word document gets a fresh counter value. It is stored in the document
                // itself so that later events can be traced back to this listener.
                specialId = CreateSpecialId();
                Microsoft.Office.Interop.Word.Document doc = (Microsoft.Office.Interop.Word.Document) _nativeObject;
                // A property left over from an earlier registration is overwritten rather than
                // added a second time. The Set call passes the id as a string.
                bool propertyExists = MSOAppInfo.GetCustomDocumentProperty(doc, PROP_SPECIAL_ID) != null;
                if(!propertyExists)
                {
                    MSOAppInfo.AddCustomDocumentProperty(doc, MSOAppObject.PROP_SPECIAL_ID, specialId);
                }
                else
                {
                    MSOAppInfo.SetCustomDocumentProperty(doc, MSOAppObject.PROP_SPECIAL_ID, "" + specialId);
                }
                Office.Log("Special Id: " + specialId);
            }
            else
            {
                // Any other native object gets no special id and no native events. The listener
                // keeps only what the base class and the lines above set.
                Office.Log("Native object not supported: " + _nativeObject.GetType());
                return;
            }
            docEventListener.SetSpecialID(specialId);

            // Excel workbooks stop here, after receiving their special id. The native event
            // handling below is for Word only.
            if(!(_nativeObject is Microsoft.Office.Interop.Word.Document))
            {
                return;
            }

            // Created on first use. Its constructor subscribes to Word's DocumentBeforeSave and
            // DocumentBeforeClose.
            if(_nativeEventListener == null)
            {
                _nativeEventListener = new NativeEventListener();
            }
            _nativeEventListener.AddDocEventListener(docEventListener, _documentInfo);
        }

        /// <summary>
        /// For a Word document this blocks the calling thread, polling every 100 ms, until the
        /// listener or the shared native listener reports that it is disposed. For other documents
        /// it returns right after the base call.
        /// </summary>
        public override void Listen(DocEventListener docEventListener)
        {
            base.Listen(docEventListener);
            if(!(_nativeObject is Microsoft.Office.Interop.Word.Document))
            {
                return;
            }
            while(!docEventListener.IsDisposed() && !_nativeEventListener.Disposed)
            {
                try
                {
                    Thread.Sleep(100);
                }
                catch(Exception e)
                {
                    Office.LogError("MSOAppObject.Listen", e);
                    // An exception while sleeping, for example an interrupted thread, marks the
                    // shared native listener as disposed. This ends the loop, and the loop of any
                    // other Listen call using the same instance.
                    _nativeEventListener.Disposed = true;
                }
            }
        }

        /// <summary>
        /// Deletes the file and then the whole folder that contains it, recursively. Nothing
        /// happens for a null path or a file that does not exist. Failures are logged and not
        /// thrown.
        /// </summary>
        public static void disposeDocumentFile(String path)
        {
            if(path == null)
            {
                return;
            }
            if(System.IO.File.Exists(path))
            {
                try
                {
                    System.IO.File.Delete(path);
                }
                catch(Exception e)
                {
                    Office.LogError("MSOAppObject.disposeDocumentFile, could not delete file", e);
                }
                // Cuts the path at its last directory separator. For example, C:\work\123\doc.docx
                // gives C:\work\123.
                String dirPath = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                if(System.IO.Directory.Exists(dirPath))
                {
                    try
                    {
                        // The true argument deletes the folder together with anything else still
                        // in it.
                        System.IO.Directory.Delete(dirPath, true);
                    }
                    catch(Exception e)
                    {
                        Office.LogError("MSOAppObject.disposeDocumentFile, could not delete directory", e);
                    }
                }
            }
        }

        /// <summary>
        /// For Word documents, this removes the listener from the shared native listener. When that
        /// was the last one, the result is -1 and the static reference is dropped, so the next
        /// registration creates a fresh instance that subscribes again.
        /// </summary>
        public override void RemoveDocEventListener(OfficeInfo officeInfo, DocEventListener docEventListener)
        {
            base.RemoveDocEventListener(officeInfo, docEventListener);
            if(!(_nativeObject is Microsoft.Office.Interop.Word.Document))
            {
                return;
            }
            if(_nativeEventListener.RemoveDocEventListener(docEventListener) == -1)
            {
                _nativeEventListener = null;
            }

            // Runs after the listener has left the lists, so no further save event for it can
            // target the file being deleted.
            disposeDocumentFile(docEventListener.GetPath());

            if(DS != null)
            {
                DS.Close();
            }
        }

        /// <summary>
        /// Holds the Word event handlers and the per-document state they need. Position i in every
        /// list belongs to the same registered document.
        /// </summary>
        private class NativeEventListener
        {
            /// <summary>
            /// Index order here defines the index used in _docInfos, _oldDocInfos and both handler
            /// lists. All five are added to together and removed from together.
            /// </summary>
            private List<NordeLor.DocEventListener> _docEventListeners;
            private List<NordeLor.DocumentInfo> _oldDocInfos;
            private List<NordeLor.DocumentInfo> _docInfos;

            /// <summary>
            /// Public so that Listen can both read it as a stop signal and set it after a failure.
            /// </summary>
            public Boolean Disposed = false;

            private List<MSOOfficeSaveHandler> _msoOfficeSaveHandlers;
            private List<MSOOfficeUnloadHandler> _msoOfficeUnloadHandlers;

            /// <summary>
            /// The Word DocID of the document most recently seen in BeforeClose. It stays 0 until
            /// the first close event.
            /// </summary>
            private int _currentDocID;

            /// <summary>
            /// True while BeforeSave runs its own Save or SaveAs, which fires BeforeSave again.
            /// </summary>
            private bool _ownSave;

            /// <summary>
            /// The subscriptions made here are removed in RemoveDocEventListener once the last
            /// listener leaves.
            /// </summary>
            public NativeEventListener()
            {
                MSOOfficeInfo.WordApp.DocumentBeforeSave += WordApp_OnDocumentBeforeSave;
                MSOOfficeInfo.WordApp.DocumentBeforeClose += WordApp_OnDocumentBeforeClose;
            }

            private void ExcelApp_OnNewWorkbook(Microsoft.Office.Interop.Excel.Workbook wb)
            {
                NordeLor.Office.Log("ExcelApp_NewWorkbook; Name: " + ((Microsoft.Office.Interop.Excel._Workbook) wb).Name);
            }

            private void ExcelApp_OnWorkbookOpen(Microsoft.Office.Interop.Excel.Workbook wb)
            {
                NordeLor.Office.Log("ExcelApp_WorkbookOpen; Name: " + ((Microsoft.Office.Interop.Excel._Workbook) wb).Name);
            }

            private void ExcelApp_OnWorkbookBeforeSave(Microsoft.Office.Interop.Excel.Workbook wb, bool saveAsUI, ref bool cancel)
            {
                NordeLor.Office.Log("ExcelApp_WorkbookBeforeSave; Name: " + ((Microsoft.Office.Interop.Excel._Workbook) wb).Name);
            }

            private void ExcelApp_OnWorkbookBeforeClose(Microsoft.Office.Interop.Excel.Workbook wb, ref bool Cancel)
            {
                NordeLor.Office.Log("ExcelApp_WorkbookBeforeClose; Name: " + ((Microsoft.Office.Interop.Excel._Workbook) wb).Name);
            }

            private void ExcelApp_OnWorkbookBeforePrint(Microsoft.Office.Interop.Excel.Workbook wb, ref bool Cancel)
            {
                NordeLor.Office.Log("ExcelApp_WorkbookBeforeClose; Name: " + ((Microsoft.Office.Interop.Excel._Workbook) wb).Name);
            }

            private void ExcelApp_OnWindowDeactivate(Microsoft.Office.Interop.Excel.Workbook Wb, Microsoft.Office.Interop.Excel.Window Wn)
            {
                // Not used.
            }

            private void ExcelApp_OnWindowActivate(Microsoft.Office.Interop.Excel.Workbook Wb, Microsoft.Office.Interop.Excel.Window Wn)
            {
            }

            /// <summary>
            /// Appends to all five lists in one call, so a document's entries share one index. Each
            /// list is created on first use.
            /// </summary>
            public void AddDocEventListener(NordeLor.DocEventListener docEventListener, NordeLor.DocumentInfo docInfo)
            {
                if(_docEventListeners == null)
                {
                    _docEventListeners = new List<NordeLor.DocEventListener>();
                }
                _docEventListeners.Add(docEventListener);
                if(_docInfos == null)
                {
                    _docInfos = new List<NordeLor.DocumentInfo>();
                }
                _docInfos.Add(docInfo);

                // The rebuilt info keeps the document as it was at registration. The save handler
                // receives it alongside the live docInfo.
                NordeLor.DocumentInfo oldDocInfo = null;
                if(docInfo is NordeLor.TemplateInfo)
                {
                    oldDocInfo = new NordeLor.TemplateInfo((NordeLor.TemplateInfo) docInfo);
                }
                else
                {
                    oldDocInfo = new NordeLor.DocumentInfo(docInfo);
                }
                // Replaces the doc id that the outer AddDocEventListener set with the one taken
                // from the newly built info.
                docEventListener.SetDocID(oldDocInfo.DocID);
                NordeLor.Office.Log("MS Excel: Server document ID (docid/officedoc; tplid/officetempl): " + docEventListener.GetDocID());

                if(_oldDocInfos == null)
                {
                    _oldDocInfos = new List<NordeLor.DocumentInfo>();
                }
                _oldDocInfos.Add(oldDocInfo);

                if(_msoOfficeSaveHandlers == null)
                {
                    _msoOfficeSaveHandlers = new List<MSOOfficeSaveHandler>();
                }
                _msoOfficeSaveHandlers.Add(new MSOOfficeSaveHandler(docEventListener, oldDocInfo, docInfo));

                if(_msoOfficeUnloadHandlers == null)
                {
                    _msoOfficeUnloadHandlers = new List<MSOOfficeUnloadHandler>();
                }
                _msoOfficeUnloadHandlers.Add(new MSOOfficeUnloadHandler(docEventListener, docInfo));
            }

            /*
             * Return value:
             *    -1 => _docEventListeners == null
             *     0 <= List index position
             */
            public int RemoveDocEventListener(NordeLor.DocEventListener docEventListener)
            {
                // Stays 0 when no list exists. It becomes -1 only after the last listener has been
                // removed, which is also when the Word events are unsubscribed.
                int nIdx = 0;
                if(_docEventListeners != null)
                {
                    // The same index is removed from every list, which keeps the five lists
                    // aligned.
                    nIdx = _docEventListeners.IndexOf(docEventListener);
                    _docEventListeners.RemoveAt(nIdx);
                    _docInfos.RemoveAt(nIdx);
                    _oldDocInfos.RemoveAt(nIdx);
                    _msoOfficeSaveHandlers.RemoveAt(nIdx);
                    _msoOfficeUnloadHandlers.RemoveAt(nIdx);
                    if(_docEventListeners.Count == 0)
                    {
                        _docEventListeners = null;
                        _docInfos = null;
                        _oldDocInfos = null;
                        _msoOfficeSaveHandlers = null;
                        _msoOfficeUnloadHandlers = null;
                        nIdx = -1;
                        // Unsubscribing here matches the constructor. Without it, Word would keep
                        // calling handlers whose lists are null.
                        MSOOfficeInfo.WordApp.DocumentBeforeSave -= WordApp_OnDocumentBeforeSave;
                        MSOOfficeInfo.WordApp.DocumentBeforeClose -= WordApp_OnDocumentBeforeClose;
                    }
                }
                return nIdx;
            }

            /// <summary>
            /// Reads the special id stored in the document and returns the first listener with an
            /// equal id, with its index in nIdx. If there is no match, it returns null with nIdx
            /// set to -1.
            /// </summary>
            private NordeLor.DocEventListener ListenerSearch(Microsoft.Office.Interop.Word.Document doc, out int nIdx)
            {
                String strSpecialId = MSOAppInfo.GetCustomDocumentProperty(doc, MSOAppObject.PROP_SPECIAL_ID);
                int specialId = -1;
                // TryParse sets specialId to 0 when the property is missing or not numeric, so
                // such a document matches a listener whose special id is 0.
                Int32.TryParse(strSpecialId, out specialId);
                Office.Log("WordApp_ListenerSearch; SpecialId: " + specialId);

                NordeLor.DocEventListener docEventListener = null;
                nIdx = -1;
                for(int i = 0; i < _docEventListeners.Count; i++)
                {
                    if(specialId == _docEventListeners[i].GetSpecialID())
                    {
                        docEventListener = _docEventListeners[i];
                        nIdx = i;
                        break;
                    }
                }
                return docEventListener;
            }

            /// <summary>
            /// Calls Word's Application.Run through late binding. The first element of oRunArgs is
            /// passed as the macro name and the rest as its arguments.
            /// </summary>
            protected Object RunMacro(object[] oRunArgs)
            {
                Object oBasicApp = MSOOfficeInfo.WordApp;
                return MSOOfficeInfo.WordApp.GetType().InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, oBasicApp, oRunArgs);
            }

            private void WordApp_OnWindowActivate(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Window wn)
            {
                // Not used.
            }

            private void WordApp_OnWindowDeactivate(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Window wn)
            {
                // Not used.
            }

            /// <summary>
            /// Reads a custom property through late binding, calling Item with the name and then
            /// Value on the result, converted with ToString.
            /// </summary>
            public String GetCustomDocumentProperty(Microsoft.Office.Interop.Word.Document doc, String name)
            {
                Object Properties;
                Object[] Parameter = new Object[1];
                Parameter[0] = name;
                Object Property;

                Properties = doc.CustomDocumentProperties;
                Type WordProperties_Type = Properties.GetType();
                String value = null;
                try
                {
                    // A missing property makes Item throw. The catch turns this into a logged
                    // error and a null result.
                    Property = WordProperties_Type.InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, Properties, Parameter);

                    value = Property.GetType().InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null, Property, new Object[0]).ToString();
                }
                catch(Exception e)
                {
                    Office.LogError("GetCustomDocumentProperty", e);
                }
                return value;
            }

            /// <summary>
            /// Handles three cases: a Save As from the UI, a plain save, and a save that follows
            /// BeforeClose for the same document. Each cancels Word's own save, rereads the title,
            /// and saves under a path built from the title if it changed. Afterwards the refreshed
            /// info goes to the save handler and the listener.
            /// </summary>
            private void WordApp_OnDocumentBeforeSave(Microsoft.Office.Interop.Word.Document doc, ref bool saveAsUI, ref bool cancel)
            {
                Office.Log("WordApp_OnDocumentBeforeSave; Native DocID: " + doc.DocID);
                // The save that this handler itself started goes through as it is.
                if(_ownSave) return;
                // nIdx is valid only when a listener was found. Every _docInfos and handler access
                // below depends on that.
                int nIdx = -1;
                NordeLor.DocEventListener docEventListener = ListenerSearch(doc, out nIdx);
                if(docEventListener != null)
                {
                    // Read-only documents are never written. The native save is cancelled and
                    // nothing else happens.
                    if(_docInfos[nIdx].ReadOnly)
                    {
                        Office.Log("===== Save mode: ReadOnly document, cancel native save, and return...");
                        cancel = true;
                        return;
                    }

                    String path = null;

                    // Setting saveAsUI to false keeps Word from showing its Save As dialog. The
                    // handler then does the saving itself.
                    if(saveAsUI)
                    {
                        Office.Log("===== SaveAs mode (user initiated): Cancel native save, cancel native UI dialogs...");
                        cancel = true;
                        saveAsUI = false;

                        String titleBackup = _docInfos[nIdx].Title;
                        Office.Log("===== SaveAs mode (user initiated): Title before: " + titleBackup);

                        // On Word version 14.0 the file properties dialog is shown, so the user
                        // can change the title before saving. On other versions the title must
                        // already have been changed.
                        Boolean isWord2010 = false;
                        isWord2010 = "14.0".Equals(((Microsoft.Office.Interop.Word._Document) doc).Application.Version.ToString());

                        if(isWord2010)
                        {
                            Office.Log("===== SaveAs mode (user initiated): Word 2010 -> Show dialog...");
                            Microsoft.Office.Interop.Word.Dialog dialog = ((Microsoft.Office.Interop.Word._Document) doc).Application.Dialogs[Microsoft.Office.Interop.Word.WdWordDialog.wdDialogFileProperties];
                            object oTimeout = System.Reflection.Missing.Value;
                            // The code treats -1 as the OK button. Any other result leaves the
                            // save cancelled and returns before the Saved notification.
                            int nButton = dialog.Show(ref oTimeout);

                            if(nButton != -1)
                            {
                                Office.Log("===== SaveAs mode (user initiated): Word 2010 -> Dialog canceled.");
                                return;
                            }
                            else
                            {
                                Office.Log("===== SaveAs mode (user initiated): Word 2010 -> Dialog left with okay.");
                            }
                        }

                        // Rereads the built-in properties, which include the title the user may
                        // just have edited.
                        _docInfos[nIdx] = MSOAppInfo.GetBuiltInDocumentProperties(_docInfos[nIdx], doc);
                        String titleAfter = _docInfos[nIdx].Title;
                        Office.Log("===== SaveAs mode (user initiated): Title after: " + titleAfter);

                        // If the title is unchanged on a version other than 14.0, only a hint is
                        // written to the Word caption and the method returns. Nothing is saved.
                        Boolean titleChanged = !(titleBackup.Equals(titleAfter));
                        if(!titleChanged && !isWord2010)
                        {
                            ((Microsoft.Office.Interop.Word._Application) MSOOfficeInfo.WordApp).Caption = "Bitte erst unter 'Datei/Informationen' den 'Titel' ändern, um unter neuem Namen zu speichern.";
                            return;
                        }

                        if(titleChanged)
                        {
                            // The file goes into the document's current folder. For example, Path
                            // C:\docs and title Report give C:\docs\Report.docx, if
                            // FilenameNormalize leaves Report unchanged.
                            String filename = NordeLor.OfficeInfo.FilenameNormalize(titleAfter) + ".docx";
                            path = ((Microsoft.Office.Interop.Word._Document) doc).Path + "/" + filename;
                            path = path.Replace('/', System.IO.Path.DirectorySeparatorChar);

                            Office.Log("===== SaveAs mode (user initiated): New Document Path: " + path);
                            // Saving under new name.
                        }
                        else
                        {
                            NordeLor.Office.Log("===== SaveAs mode (user initiated): Document title and path not changed.");
                        }

                        // path is still null when the title is unchanged. In that case Save
                        // overwrites the current file and objectPath is not used.
                        Object objectPath = path;
                        try
                        {
                            _ownSave = true;
                            if(titleChanged)
                            {
                                // SaveAs with a new path fires BeforeSave again, which _ownSave
                                // lets through.
                                Object missing = System.Type.Missing;
                                ((Microsoft.Office.Interop.Word._Document) doc).SaveAs(ref objectPath, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                            }
                            else
                            {
                                ((Microsoft.Office.Interop.Word._Document) doc).Save();
                            }
                        }
                        catch(Exception e)
                        {
                            Office.LogError("===== SaveAs mode (user initiated): Error saving document with new title", e);
                        }
                        finally
                        {
                            _ownSave = false;
                        }

                        // After a Save As to a new file, the listener gets the new path and title.
                        // Its doc id is cleared, so the saved file is no longer tied to the
                        // previous server id.
                        if(titleChanged && path != null)
                        {
                            docEventListener.SetPath(path);
                            docEventListener.SetDocID(null);
                            docEventListener.SetTitle(titleAfter);
                            _docEventListeners[nIdx] = docEventListener;
                        }

                        if(titleChanged)
                        {
                            ((Microsoft.Office.Interop.Word._Application) MSOOfficeInfo.WordApp).Caption = "Dokument mit neuem Titel ('" + titleAfter + "') neu angelegt.";
                            NordeLor.Office.Log("===== SaveAs mode (user initiated): New Document saved with new title: '" + titleAfter + "'.");
                        }
                        else
                        {
                            NordeLor.Office.Log("===== SaveAs mode (user initiated): Document overwritten with old title: '" + titleBackup + "'.");
                        }
                    }
                    else if(_currentDocID != doc.DocID)
                    {
                        // Reached when the saving document is not the one recorded by the last
                        // BeforeClose, that is, a plain user save. Unlike Save As, this branch
                        // keeps the listener's doc id.
                        Office.Log("===== Save mode (user initiated): Cancel native save...");
                        cancel = true;

                        // Same title comparison as in Save As, but a title change here leads
                        // straight to SaveAs, with no dialog and no hint.
                        String titleBackup = _docInfos[nIdx].Title;
                        Office.Log("===== Save mode (user initiated): Title before: " + titleBackup);

                        /* Update old props with props cached before backup. */
                        _docInfos[nIdx] = MSOAppInfo.GetBuiltInDocumentProperties(_docInfos[nIdx], doc);
                        String titleAfter = _docInfos[nIdx].Title;
                        Office.Log("===== Save mode (user initiated): Title after: " + titleAfter);

                        Boolean titleChanged = !(titleBackup.Equals(titleAfter));

                        if(titleChanged)
                        {
                            String filename = NordeLor.OfficeInfo.FilenameNormalize(titleAfter) + ".docx";
                            path = ((Microsoft.Office.Interop.Word._Document) doc).Path + "/" + filename;
                            path = path.Replace('/', System.IO.Path.DirectorySeparatorChar);

                            Office.Log("===== Save mode (user initiated): New Document Path: " + path);
                        }

                        NordeLor.Office.Log("===== Save mode (user initiated): Save/overwrite document with " + (titleChanged ? "new" : "old") + " title...");
                        Object objectPath = path;
                        try
                        {
                            _ownSave = true;
                            if(titleChanged)
                            {
                                Object missing = System.Type.Missing;
                                ((Microsoft.Office.Interop.Word._Document) doc).SaveAs(ref objectPath, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                            }
                            else
                            {
                                ((Microsoft.Office.Interop.Word._Document) doc).Save();
                            }
                        }
                        catch(Exception e)
                        {
                            Office.LogError("===== Save mode (user initiated): Error saving document", e);
                        }
                        finally
                        {
                            _ownSave = false;
                        }

                        // path is set only when the title changed, so an overwrite in place leaves
                        // the listener's path and title alone.
                        if(!(path is null))
                        {
                            docEventListener.SetPath(path);
                            docEventListener.SetTitle(titleAfter);
                            _docEventListeners[nIdx] = docEventListener;
                        }
                        ((Microsoft.Office.Interop.Word._Application) MSOOfficeInfo.WordApp).Caption = "Dokument mit " + (titleChanged ? "neuem Titel ('" + titleAfter + "')" : "altem Titel") + " überschrieben.";
                    }
                    else
                    {
                        // Auto save still enabled...
                        Office.Log("===== Save mode (closed via 'X'): Check for auto save...");
                        // Reached when BeforeClose just recorded this document's id. The WordBasic
                        // IsAutosaveEvent flag, read through late binding, separates Word's
                        // autosave from a real save on close.
                        Object WordBasic = ((Microsoft.Office.Interop.Word._Application) MSOOfficeInfo.WordApp).WordBasic;
                        // When the flag is 1, the handler returns without cancelling, so Word's
                        // autosave goes ahead and no Saved notification is sent.
                        if(Int32.Parse(WordBasic.GetType().InvokeMember("IsAutosaveEvent", System.Reflection.BindingFlags.GetProperty, null, WordBasic, null).ToString()) == 1)
                        {
                            Office.Log("===== Save mode (closed via 'X'): Word initiated AutoSave though user chose not to save (for errors in usage or NSA purposes ;) )");
                            return;
                        }

                        Office.Log("===== Save mode (closed via 'X'): Cancel native Office save...");
                        // From here on the close case does the same as the plain save: title
                        // check, Save or SaveAs, and a caption message.
                        cancel = true;

                        String titleBackup = _docInfos[nIdx].Title;
                        Office.Log("===== Save mode (closed via 'X'): Title before: " + titleBackup);

                        /* Update old props with props cached before backup. */
                        _docInfos[nIdx] = MSOAppInfo.GetBuiltInDocumentProperties(_docInfos[nIdx], doc);
                        String titleAfter = _docInfos[nIdx].Title;
                        Office.Log("===== Save mode (closed via 'X'): Title after: " + titleAfter);

                        Boolean titleChanged = !(titleBackup.Equals(titleAfter));

                        if(titleChanged)
                        {
                            String filename = NordeLor.OfficeInfo.FilenameNormalize(titleAfter) + ".docx";
                            path = ((Microsoft.Office.Interop.Word._Document) doc).Path + "/" + filename;
                            path = path.Replace('/', System.IO.Path.DirectorySeparatorChar);

                            Office.Log("===== Save mode (closed via 'X'): New Document Path: " + path);
                        }

                        NordeLor.Office.Log("===== Save mode (closed via 'X'): Save/overwrite document with " + (titleChanged ? "new" : "old") + " title...");
                        Object objectPath = path;
                        try
                        {
                            _ownSave = true;
                            if(titleChanged)
                            {
                                Object missing = System.Type.Missing;
                                ((Microsoft.Office.Interop.Word._Document) doc).SaveAs(ref objectPath, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                            }
                            else
                            {
                                ((Microsoft.Office.Interop.Word._Document) doc).Save();
                            }
                        }
                        catch(Exception e)
                        {
                            Office.LogError("===== Save mode (closed via 'X'): Error saving document", e);
                        }
                        finally
                        {
                            _ownSave = false;
                        }

                        if(!(path is null))
                        {
                            docEventListener.SetPath(path);
                            docEventListener.SetTitle(titleAfter);
                            _docEventListeners[nIdx] = docEventListener;
                        }
                        ((Microsoft.Office.Interop.Word._Application) MSOOfficeInfo.WordApp).Caption = "Dokument mit " + (titleChanged ? "neuem ('" + titleAfter + "')" : "altem") + " Titel überschrieben.";
                    }
                    // Rereads the properties after saving, so the info passed on reflects the
                    // saved document.
                    _docInfos[nIdx] = MSOAppInfo.GetBuiltInDocumentProperties(_docInfos[nIdx], doc);

                    // The modify date is set from the local clock, not read from the document.
                    _docInfos[nIdx].ModifyDate = DateTime.Now;

                    // The handler's _docInfo is replaced on every save. Checking starts only if it
                    // is not already running, so repeated saves do not start it twice.
                    MSOOfficeSaveHandler msoSaveHandler = _msoOfficeSaveHandlers[nIdx];
                    msoSaveHandler._docInfo = _docInfos[nIdx];
                    if(!msoSaveHandler.Checking)
                    {
                        msoSaveHandler.StartChecking(doc, false);
                    }

                    // The listener is told about the save only on paths that reach this point. The
                    // read-only case and the early returns in Save As and autosave skip it.
                    docEventListener.Saved(new NordeLor.DocEvent(_docInfos[nIdx], "OnDocumentBeforeSave"));
                }
            }

            /// <summary>
            /// Records the closing document's id before Word's save prompt can fire BeforeSave. It
            /// also starts the unload handler's check once.
            /// </summary>
            private void WordApp_OnDocumentBeforeClose(Microsoft.Office.Interop.Word.Document doc, ref bool cancel)
            {
                Office.Log("WordApp_OnDocumentBeforeClose; Native DocID: " + doc.DocID);
                // Set even for documents with no listener. A later BeforeSave compares against it
                // to pick the save-on-close branch.
                _currentDocID = doc.DocID;
                int nIdx = -1;
                NordeLor.DocEventListener docEventListener = ListenerSearch(doc, out nIdx);
                if(docEventListener != null)
                {
                    {
                        MSOOfficeUnloadHandler msoUnloadHandler = _msoOfficeUnloadHandlers[nIdx];
                        if(!msoUnloadHandler.Checking)
                        {
                            msoUnloadHandler.StartChecking();
                        }
                    }
                    // Marking a read-only document as saved keeps Word from offering to save it on
                    // close.
                    if(_docInfos[nIdx].ReadOnly)
                    {
                        doc.Saved = true;
                    }
                }
            }

            /// <summary>
            /// Forwards a print to the matching listener with the document's current info.
            /// Documents without a listener are ignored.
            /// </summary>
            private void WordApp_OnDocumentBeforePrint(Microsoft.Office.Interop.Word.Document doc, ref bool cancel)
            {
                NordeLor.Office.Log("WordApp_OnDocumentBeforePrint");
                int nIdx = -1;
                NordeLor.DocEventListener docEventListener = ListenerSearch(doc, out nIdx);
                if(docEventListener != null)
                {
                    docEventListener.Printed(new NordeLor.DocEvent(_docInfos[nIdx], "OnPrint"));
                }
            }

            private void WordApp_OnDocumentChange()
            {
                // Not used.
            }

            /// <summary>
            /// Passes the open event to the listener's Unhandled method, tagged "OnDocumentOpen".
            /// </summary>
            private void WordApp_OnDocumentOpen(Microsoft.Office.Interop.Word.Document doc)
            {
                NordeLor.Office.Log("WordApp_OnDocumentOpen");

                int nIdx = -1;
                NordeLor.DocEventListener docEventListener = ListenerSearch(doc, out nIdx);
                if(docEventListener != null)
                {
                    docEventListener.Unhandled(new NordeLor.DocEvent(_docInfos[nIdx], "OnDocumentOpen"));
                }
            }

            private void WordApp_OnNewDocument(Microsoft.Office.Interop.Word.Document doc)
            {
                NordeLor.Office.Log("WordApp_OnNewDocument");
                int nIdx = -1;
                NordeLor.DocEventListener docEventListener = ListenerSearch(doc, out nIdx);
                if(docEventListener != null)
                {
                    docEventListener.Unhandled(new NordeLor.DocEvent(_docInfos[nIdx], "OnNewDocument"));
                }
            }

            private void WordApp_OnQuit()
            {
                NordeLor.Office.Log("WordApp_OnQuit");
            }
        }

        static MSOAppObject() {}
    }
}
