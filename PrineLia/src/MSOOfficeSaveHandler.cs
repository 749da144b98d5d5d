/*
 * Finishes a Word save: it copies the saved file, rebuilds the document or template record from
 * that copy, and reports it to the DocEventListener through SaveDone. StartChecking does this
 * either inline or on a background thread through Handle_WaitForAfterSave, which first checks the
 * saved state and the file's last write time. _checking is true while work is pending, and the
 * listener is marked busy around it. The old record supplies the IDs, realisation and tag that the
 * rebuilt record keeps.
 */
using System;
using System.Threading;
using System.IO;
using NordeLor;

namespace PrineLia

{
	public class MSOOfficeSaveHandler
	{
		private DocEventListener _del;
		/// <summary>
		/// In milliseconds: a file last written more than 20 seconds before the check counts as not
		/// saved.
		/// </summary>
		private static long TIME_TO_SAVE = 20000;
		private DocumentInfo _oldDocInfo;
		public DocumentInfo _docInfo;
		public bool _checking = false;

		/// <summary>
		/// These COM HRESULTs are looked for as text inside exception messages. A disconnection is
		/// only logged, while the other three stop the wait as an error.
		/// </summary>
		private string RPC_E_SERVERCALL_RETRYLATER = "0x8001010A";
		private string RPC_E_CALL_REJECTED = "0x80010001";
		private string RPC_E_DISCONNECTED = "0x80010108";
		private string UNKNOWN_INTERFACE = "0x800706B5";

		public MSOOfficeSaveHandler(DocEventListener del, DocumentInfo oldDocInfo, DocumentInfo docInfo)
		{
			_del = del;
			_oldDocInfo = oldDocInfo;
			_docInfo = docInfo;
			Office.Log("MSOWordSaveHandler FilePath: " + _del.GetPath());
		}

		public bool Checking
		{
			get { return _checking; }
		}

		public void StartChecking(Microsoft.Office.Interop.Word.Document doc, bool threaded)
		{
			Office.Log("MSOWordSaveHandler StartChecking");
			// The threaded path returns at once, and the background thread later clears _checking
			// and the busy flag itself. IsBackground keeps that thread from holding the process
			// open.
			if (threaded == true)
			{
				_checking = true;
				Thread oThread = new Thread(
					delegate()
					{
						Handle_WaitForAfterSave(doc);
						return;
					}
				);
				oThread.IsBackground = true;
				oThread.Start();
			}
			else
			{
				// The inline path skips the saved-state and timing checks and reports straight
				// away.
				_checking = true;
				DocumentInfo docInfo = UpdateDocumentInfo();
				if (docInfo != null)
					_del.SaveDone(new DocEvent(docInfo, "SaveDone"));
				_del.SetBusy(false);
				_checking = false;
			}
		}

		private DocumentInfo UpdateDocumentInfo()
		{
			string docURL = _del.GetPath();
			string origFilPath = docURL;

			Office.Log("MSOWordSaveHandler - UpdateDocumentInfo; Path: " + docURL);

			// The path must contain .docx; for example, C:\docs\Report.docx gives the copy
			// C:\docs\Report_sav.docx. Without .docx, IndexOf returns -1 and Substring throws.
			// File.Copy does not overwrite, so a leftover copy with that name also makes it throw.
			int pos = docURL.IndexOf(".docx");
			docURL = docURL.Substring(0, pos);
			docURL += "_sav.docx";
			if (File.Exists(origFilPath))
				File.Copy(origFilPath, docURL);
			else
			{
				Office.Log("WARNING: File not available: " + origFilPath);
				return null;
			}
			// For a template, _docInfo becomes a new document record that refers to the rebuilt
			// template only through TplRef. Otherwise the record itself is rebuilt and any
			// template reference is cleared.
			if (_oldDocInfo is TemplateInfo)
			{
				MSOTemplateInfo tplInfo = new MSOTemplateInfo(_docInfo);
				tplInfo.UpdateBinary(docURL);
				_docInfo = new MSODocumentInfo();
				// A listener without a DocID stands for a new document, so its creation date is
				// taken from the last modification date.
				if (_del.GetDocID() == null)
					tplInfo.CreationDate = tplInfo.ModifyDate;
				tplInfo.DocID = _del.GetDocID();
				tplInfo.PaID = _oldDocInfo.PaID;
				tplInfo.DPaID = _oldDocInfo.DPaID;
				tplInfo.DocumentRealisation = _oldDocInfo.DocumentRealisation;
				tplInfo.Tag = _oldDocInfo.Tag;
				tplInfo.SearchID = _del.GetID();
				_docInfo.TplRef = new TemplateRef(tplInfo);
				_docInfo.Title = tplInfo.Title;
				_del.SetTitle(tplInfo.Title);
			}
			else
			{
				_docInfo = new MSODocumentInfo(_docInfo);
				((MSODocumentInfo) _docInfo).UpdateBinary(docURL);
				if (_del.GetDocID() == null)
					_docInfo.CreationDate = _docInfo.ModifyDate;
				_docInfo.DocID = _del.GetDocID();
				_docInfo.PaID = _oldDocInfo.PaID;
				_docInfo.DPaID = _oldDocInfo.DPaID;
				_docInfo.DocumentRealisation = _oldDocInfo.DocumentRealisation;
				_docInfo.Tag = _oldDocInfo.Tag;
				_docInfo.SearchID = _del.GetID();
				_docInfo.TplRef = null;
				_del.SetTitle(_docInfo.Title);
			}

			// The temporary copy is removed once its bytes are in the record.
			if (File.Exists(docURL))
				File.Delete(docURL);

			return _docInfo;
		}


		private void Handle_WaitForAfterSave(Microsoft.Office.Interop.Word.Document doc)
		{
			Office.Log("MSOWordSaveHandler - StartChecking: WaitForAfterSave");

			bool saved = false;
			FileInfo fInfo = null;
			string woPath = _del.GetPath();
			bool exc = false;
			bool error = false;
			// exc and fInfo record that reading the saved state failed, and error ends the wait on
			// retry-later, rejected or unknown-interface failures. IndexOf > 0 requires the code
			// to appear after the first character of the message.
			while ((saved == false || exc) && error == false)
			{
				try
				{
					saved = true;
				}
				catch (Exception ex)
				{
					Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave: Error getting saved state: " + ex.Message);
					string strMsg = ex.Message;
					if (strMsg.IndexOf(RPC_E_DISCONNECTED) > 0)
						Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave: RPC_E_DISCONNECTED");
					else if (strMsg.IndexOf(RPC_E_SERVERCALL_RETRYLATER) > 0)
					{
						Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave: RPC_E_SERVERCALL_RETRYLATER");
						error = true;
					}
					else if (strMsg.IndexOf(RPC_E_CALL_REJECTED) > 0)
					{
						Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave: RPC_E_CALL_REJECTED");
						error = true;
					}
					else if (strMsg.IndexOf(UNKNOWN_INTERFACE) > 0)
					{
						Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave: UNKNOWN_INTERFACE");
						error = true;
					}
					else
						Office.Log("MSOWordSaveHandler - StartChecking: " + ex.Message);

					try
					{
						if (woPath != null && File.Exists(woPath))
							fInfo = new FileInfo(woPath);
					}
					catch (Exception ex2)
					{
						Office.Log("Error getting FileInfo (Path): " + ex2.Message + "(" + (_del.GetPath() == null ? "null" : _del.GetPath()) + ")");
					}
					finally
					{
						exc = true;
					}

					break;
				}

				Thread.Sleep(20);
			}

			if (error == true)
			{
				Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave - Big problem!");
				return;
			}

			Office.Log("MSOWordSaveHandler - StartChecking: Handle_WaitForAfterSave - Document saved");
			_del.SetBusy(true);

			DateTime lastSaveTimeW = DateTime.Now;

			// With no failure recorded, the document is marked saved in Word. Only if that COM
			// call fails does the file's write time decide, as in the branch below.
			if (fInfo == null && exc == false)
			{
				try
				{
					((Microsoft.Office.Interop.Word._Document) doc).Saved = true;
				}
				catch (Exception ex)
				{
					Office.Log("Error setting saved state: " + ex.Message);
					try
					{
						if (woPath != null && File.Exists(woPath))
							fInfo = new FileInfo(woPath);
						if (fInfo != null)
						{
							fInfo.Refresh();
							lastSaveTimeW = fInfo.LastWriteTime;
							Office.Log("Last write time: " + lastSaveTimeW);
							DateTime afterSaveTimeW = DateTime.Now;
							Office.Log("Current time: " + afterSaveTimeW);         
							// For example, a last write at 10:00:00 checked at 10:00:25 exceeds
							// the 20-second window, so the save counts as missing and nothing is
							// reported. Checked at 10:00:05, processing continues.
							if (afterSaveTimeW > lastSaveTimeW.AddMilliseconds(TIME_TO_SAVE))
							{
								Thread.Sleep(2000);
								Office.Log("Not saved (no initial problem, but time)?");
								_del.SetBusy(false);
								_checking = false;
								return;
							}
						}
					}
					catch (System.Exception ex2)
					{
						Office.Log("Error analyzing wrong saved state: " + ex2.Message);
						_del.SetBusy(false);
						_checking = false;
						return;
					}
				}
			}
			else if (fInfo != null)
			{
				fInfo.Refresh();
				lastSaveTimeW = fInfo.LastWriteTime;
				Office.Log("Last write time: " + lastSaveTimeW);
				DateTime afterSaveTimeW = DateTime.Now;
				Office.Log("Current time: " + afterSaveTimeW);         
				if (DateTime.Now > lastSaveTimeW.AddMilliseconds(TIME_TO_SAVE))
				{
					Thread.Sleep(2000);
					Office.Log("Not saved (initial problem and time)?");
					_del.SetBusy(false);
					_checking = false;
					return;
				}
			}
			else
			{
				// With neither a readable saved state nor file info, the save is given up.
				Thread.Sleep(2000);
				Office.Log("Not saved (a lot of problems...)?");
				_del.SetBusy(false);
				_checking = false;
				return;
			}

			DocumentInfo docInfo = null;
			// UpdateDocumentInfo errors are only logged, and the listener still leaves the busy
			// state below.
			try
			{
				docInfo = UpdateDocumentInfo();
			}
			catch (Exception ex)
			{
				Office.Log("Error updating document info: " + ex.Message);
			}
			if (docInfo != null)
				_del.SaveDone(new DocEvent(docInfo, "SaveDone"));
			
			_del.SetBusy(false);
			_checking = false;
		}
	}
}
