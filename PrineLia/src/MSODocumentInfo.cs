/*
 * Builds the metadata record for a Word document: its type, author, comments, keywords, subject,
 * title, dates and the raw file bytes in _baBinary. The URL constructor opens the file through the
 * shared Word instance from MSOOfficeInfo.WordApp. The native-object constructor reads a Word
 * document that is already open. UpdateBinary only refreshes the bytes from a path. Properties are
 * read by late-bound calls on the document's BuiltInDocumentProperties, taking Item by a
 * WdBuiltInProperty code and then its Value. Failures are logged and swallowed, so a caller gets
 * an object filled only up to the failing step.
 */
using NordeLor;
using System;
using System.IO;
using System.Reflection;

namespace PrineLia
{
	/// <summary>
	/// Summary description for MSODocumentInfo.
	/// </summary>
	public class MSODocumentInfo : DocumentInfo
	{
		#region CONSTRUCTORS
		public MSODocumentInfo()
			: base()
		{
			// Only the document type is set here; every other field is left as the base
			// constructor leaves it.
			DocumentType = DOCTYPE_MSO_WORD; 
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MSODocumentInfo(DocumentInfo docInfo)
			: base(docInfo)
		{
			DocumentType = DOCTYPE_MSO_WORD; 
		}

		/// <summary>
		/// Points the record at url and replaces _baBinary with the file's bytes. The path is
		/// stored even if the file is missing or the read throws; in those cases _baBinary keeps
		/// its previous content and the failure shows only in the log. The save handler calls this
		/// with a temporary copy of the saved document.
		/// </summary>
		public void UpdateBinary(string url)
		{
			_strURL = url;

			Office.Log("Document path: " + _strURL);

			try
			{
				if (File.Exists(_strURL))
				{
					Office.Log("Document path exists: " + _strURL);
					// Unlike the constructors below, this open does not ask for
					// FileShare.ReadWrite, so a file another process holds open can make File.Open
					// throw into the catch.
					using (FileStream fs = File.Open(_strURL, FileMode.Open, FileAccess.Read))
					{
						_baBinary = new byte[(int) fs.Length];
						fs.Read(_baBinary,0,(int) fs.Length);
						fs.Close();
					}

					Office.Log("Document file read successfully.");
				}
			}
			catch (Exception ex)
			{
				Office.Log("Update binary: " + ex.Message);
			}
		}

		public MSODocumentInfo(string url)
			: base(url)
		{
			// A null URL from the base constructor leaves the object empty, without even a
			// document type.
			if (_strURL == null)
				return;

			DocumentType = DOCTYPE_MSO_WORD; 
			Microsoft.Office.Interop.Word.Document oDoc = null;
			// nOpen records how many documents Word had open before Open, so the catch can tell
			// whether this call added one.
			int nOpen = 0;
			try{
				Microsoft.Office.Interop.Word.Documents objDoc = MSOOfficeInfo.WordApp.Documents;
				nOpen = objDoc.Count;

				object oOpenObjURL = _strURL;
				object oOpenObjFalse = false;
				object oOpenObjTrue = true;
				object oMissingObj = Missing.Value;

				// The positional Documents.Open arguments are: the file name, no conversion
				// prompt, not read-only and not added to recent files. OpenAndRepair and
				// NoEncodingDialog are true. Arguments passed as Missing.Value take Word's
				// defaults.
				oDoc = objDoc.Open(
					ref oOpenObjURL,
					ref oOpenObjFalse,
					ref oOpenObjFalse,
					ref oOpenObjFalse,
					ref oMissingObj,
					ref oMissingObj,
					ref oMissingObj,
					ref oMissingObj,
					ref oMissingObj,
					ref oMissingObj,
					ref oOpenObjFalse,
					ref oMissingObj,
					ref oOpenObjTrue,
					ref oMissingObj,
					ref oOpenObjTrue,
					ref oMissingObj);
				object oBuiltInProperties = oDoc.BuiltInDocumentProperties;
				Type typeDocBuiltInProperties = oBuiltInProperties.GetType();
				object oProperty = null;
				Type typeProperty = null;

				// Each property takes two late-bound steps, Item by its WdBuiltInProperty code and
				// then Value, because the collection is only reachable as object. A null Value
				// makes ToString throw, which jumps to the catch and skips every later assignment,
				// including the bytes and _oNativeObject.
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyAuthor});
				typeProperty = oProperty.GetType();
				Author = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyComments});
				typeProperty = oProperty.GetType();
				Description = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyKeywords});
				typeProperty = oProperty.GetType();
				Keywords = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertySubject});
				typeProperty = oProperty.GetType();
				Theme = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyTitle});
				typeProperty = oProperty.GetType();
				Title = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyTimeCreated});
				typeProperty = oProperty.GetType();
				// The date goes through its string form, so DateTime.Parse reads it with the
				// current culture; text it cannot parse throws into the catch.
				CreationDate = DateTime.Parse(typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString());
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyTimeLastSaved});
				typeProperty = oProperty.GetType();
				ModifyDate = DateTime.Parse(typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString());

				// Word has the document open, so its writes are shared.
				if (File.Exists(_strURL))
					using (FileStream fs = File.Open(_strURL, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						_baBinary = new byte[(int) fs.Length];
						fs.Read(_baBinary,0,(int) fs.Length);
					}

				// The Word document is assigned only after every property read has succeeded. If a
				// read fails, a document that this call opened is closed again.
				_oNativeObject = oDoc; 
			}
			catch (Exception ex)
			{
				Office.LogError("MSODocumentInfo.Ctr", ex);
				// The document is closed without saving only if Word's count grew, for example 2
				// before and 3 now. A document that was already open before this call leaves the
				// count unchanged and stays open.
				if (oDoc != null && MSOOfficeInfo.WordApp.Documents.Count > nOpen)
				{
					try
					{
						object oSaveChanges = false;
						object oMissingClose = Missing.Value;
						oDoc.Close(ref oSaveChanges, ref oMissingClose, ref oMissingClose);
					}
					catch (Exception exClose)
					{
						Office.LogError("MSODocumentInfo.Ctr", exClose);
					}
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MSODocumentInfo(string strURL, object nativeObject)
			: base(strURL, nativeObject)
		{
			// Both the path and the live Word document are required; this constructor never opens
			// or closes a document and only reads from the given one.
			if (_strURL == null || _oNativeObject == null)
				return;

			DocumentType = DOCTYPE_MSO_WORD; 
			Office.Log("MSODocumentInfo Ctr: " + strURL + " " + nativeObject);
			try
			{
				object oBuiltInProperties = ((Microsoft.Office.Interop.Word.Document)_oNativeObject).BuiltInDocumentProperties;
				Type typeDocBuiltInProperties = oBuiltInProperties.GetType();
				object oProperty = null;
				Type typeProperty = null;

				// Only the five text properties are read here; CreationDate and ModifyDate are not
				// touched by this constructor.
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyAuthor});
				typeProperty = oProperty.GetType();
				Author = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyComments});
				typeProperty = oProperty.GetType();
				Description = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyKeywords});
				typeProperty = oProperty.GetType();
				Keywords = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertySubject});
				typeProperty = oProperty.GetType();
				Theme = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();
				oProperty = typeDocBuiltInProperties.InvokeMember("Item", BindingFlags.GetProperty, null, oBuiltInProperties, new object[]{Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyTitle});
				typeProperty = oProperty.GetType();
				Title = typeProperty.InvokeMember("Value", BindingFlags.GetProperty, null, oProperty, null).ToString();

				Office.Log("Document path: " + _strURL);

				if (File.Exists(_strURL))
				{
					Office.Log("Document path exists: " + _strURL);
					// Word has the document open, so its writes are shared.
					using (FileStream fs = File.Open(_strURL, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						_baBinary = new byte[(int) fs.Length];
						fs.Read(_baBinary,0,(int) fs.Length);
						fs.Close();
					}
					Office.Log("Document file read successfully.");
				}
			}
			catch (Exception ex)
			{
				// A failure keeps the fields read so far and may leave _baBinary unset.
				Office.LogError("MSODocumentInfo.Ctr", ex);
			}
		}
		#endregion
	}
}
