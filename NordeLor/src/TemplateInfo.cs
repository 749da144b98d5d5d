/*
 * Carries template metadata inherited from DocumentInfo and serialises it as a "template-info"
 * element. GetTemplateInfo maps element names to types on a BOXmlReader, parses the stream, closes
 * it and returns the first top-level object. Any exception during this is logged and null is
 * returned. The copy constructors copy property values one by one. ToXml writes the attributes,
 * then nested template, custom-info, sheet and variable elements, then Base64 binary text.
 */
using System;
using System.IO;

namespace NordeLor
{
	/// <summary>
	/// Template InformationBean
	/// </summary>
	public class TemplateInfo : DocumentInfo
	{
		#region static
		/// <summary>
		/// Get XML template info
		/// </summary>
		/// <param name="stream">XML Stream</param>
		/// <returns>template info</returns>
		public static TemplateInfo GetTemplateInfo(Stream stream)
		{
			// Stays null when mapping, parsing or the cast fails, so callers must check for null.
			TemplateInfo templateInfo = null;
			try
			{
				BOXmlReader inp = new BOXmlReader();
				// Every tag must be mapped before parsing so the reader can build objects for
				// nested elements; "template" maps to TemplateRef, whose FromXml picks up a nested
				// TemplateInfo, so references are read recursively.
				inp.Map("template-info", typeof(NordeLor.TemplateInfo));
				inp.Map("user-variable", typeof(NordeLor.UserVariable));
				inp.Map("sel-variable", typeof(NordeLor.SelVariable));
				inp.Map("ssheet", typeof(NordeLor.SSheet));
				inp.Map("selresult", typeof(NordeLor.SelResult));
				inp.Map("template", typeof(NordeLor.TemplateRef));
				inp.Map("custom-info", typeof(NordeLor.CustomInfo));

				// The stream is closed only after a successful parse; an exception skips Close and
				// goes straight to the catch.
				inp.SetXML(inp.ParseXML(stream, false));
				stream.Close();

				// An empty object list or a root of another type throws here, which the catch
				// turns into a logged null result.
				templateInfo = (TemplateInfo)(inp.GetObjects()[0]);
			}
			catch (Exception e)
			{
				// Errors are logged under this method's name and swallowed.
				Office.LogError("TemplateInfo.GetTemplateInfo", e);
			}
			return templateInfo;
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public TemplateInfo() : this((TemplateInfo)null)
		{
		}

		/// <summary>
		/// Copy Constructor from Document Info
		/// </summary>
		/// <param name="docInfo">Document Info</param>
		public TemplateInfo(DocumentInfo docInfo)
		{
			if (docInfo != null)
			{
				Title = docInfo.Title;
				Theme = docInfo.Theme;
				Keywords = docInfo.Keywords;
				Description = docInfo.Description;
				Author = docInfo.Author;
				Ext = docInfo.Ext;
				Binary = docInfo.Binary;

				DocumentType = docInfo.DocumentType;
				DocumentRealisation = docInfo.DocumentRealisation;
				ReadOnly = docInfo.ReadOnly;
				DirectPrint = docInfo.DirectPrint;

				DocID = docInfo.DocID;
				PaID = docInfo.PaID;
				DPaID = docInfo.DPaID;
				SearchID = docInfo.SearchID;

				UserVariables = docInfo.UserVariables;
				// SEL variables, dates, URL and native object are not among the copied values, so
				// they keep their defaults.
				SSheets = docInfo.SSheets;

				TplRef = docInfo.TplRef;
				CInfo = docInfo.CInfo;
			}
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="templateInfo">Template Info</param>
		public TemplateInfo(TemplateInfo templateInfo)
		{
			// The parameterless constructor arrives here with null, which leaves every field at
			// its default.
			if (templateInfo != null)
			{
				Title = templateInfo.Title;
				Theme = templateInfo.Theme;
				Keywords = templateInfo.Keywords;
				Description = templateInfo.Description;
				Author = templateInfo.Author;
				Ext = templateInfo.Ext;
				Binary = templateInfo.Binary;

				DocumentType = templateInfo.DocumentType;
				DocumentRealisation = templateInfo.DocumentRealisation;
				ReadOnly = templateInfo.ReadOnly;
				DirectPrint = templateInfo.DirectPrint;

				DocID = templateInfo.DocID;
				PaID = templateInfo.PaID;
				DPaID = templateInfo.DPaID;
				SearchID = templateInfo.SearchID;

				UserVariables = templateInfo.UserVariables;
				SSheets = templateInfo.SSheets;

				TplRef = templateInfo.TplRef;
				CInfo = templateInfo.CInfo;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strURL">URL</param>
		public TemplateInfo(string strURL) : this()
		{
			// Runs after the parameterless chain, so only the URL differs from a fresh default
			// instance.
			_strURL = strURL;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strURL">URL</param>
		/// <param name="oNativeObject">native office suite object</param>
		public TemplateInfo(string strURL, object oNativeObject) : this(strURL)
		{
			// Chains through the URL constructor, so both fields are set on an otherwise default
			// instance.
			_oNativeObject = oNativeObject;
		}

		#region BOXmlObject
		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML ouput</param>
		public override void ToXml(BOXmlOutput outp)
		{
			// Attributes come first (texts, dates, type, realisation, readonly flag, IDs), then
			// child elements, then text content.
			outp.BeginElement("template-info");
			outp.SetAttr("title", _strTitle);
			outp.SetAttr("author", _strAuthor);
			outp.SetAttr("theme", _strTheme);
			outp.SetAttr("keywords", _strKeywords);
			outp.SetAttr("description", _strDescription);
			outp.SetAttr("ext", _strExt);

			String strCreationDate = null;
			String strModifyDate = null;
			try
			{
				// Both dates become year-month-day, a space, then 24-hour time with seconds; if
				// formatting throws, the error is logged and the unformatted attributes are
				// written as null.
				strCreationDate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", _creationDate);
				strModifyDate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", _modifyDate);
			}
			catch (Exception e)
			{
				Office.LogError("TemplateInfo.ToXml", e);
			}

			outp.SetAttr("creation-date", strCreationDate);
			outp.SetAttr("modify-date", strModifyDate);
			// DirectPrint is copied by the constructors but not written here.
			outp.SetAttr("document-type", _nDocumentType);
			outp.SetAttr("document-realisation", _strDocumentRealisation);
			outp.SetAttr("readonly", _bReadOnly);

			outp.SetAttr("docid", _strDocID);
			outp.SetAttr("paid", _strPaID);
			outp.SetAttr("dpaid", _strDPaID);
			outp.SetAttr("searchid", _lSearchID);

			// Null children are skipped; the template reference writes a "template" element
			// holding its own nested template-info.
			if (_tplRef != null)
			{
				_tplRef.ToXml(outp);
			}

			if (_cInfo != null)
			{
				_cInfo.ToXml(outp);
			}

			// Child order is template, custom info, sheets, user variables, SEL variables; array
			// elements are expected to be non-null.
			if (_aSSheets != null)
			{
				foreach (SSheet ssheet in _aSSheets)
				{
					ssheet.ToXml(outp);
				}
			}

			if (_aUserVariables != null)
			{
				foreach (UserVariable userVariable in _aUserVariables)
				{
					userVariable.ToXml(outp);
				}
			}

			if (_aSelVariables != null)
			{
				foreach (SelVariable selVariable in _aSelVariables)
				{
					selVariable.ToXml(outp);
				}
			}

			// Binary content goes out as Base64 element text only when non-empty; a null or
			// zero-length array writes no text.
			if (_baBinary != null && _baBinary.Length > 0)
			{
				String strBinary = null;
				strBinary = Convert.ToBase64String(_baBinary);
				outp.SetValue(strBinary);
			}

			// Closes template-info after its children and text.
			outp.EndElement();
		}
		#endregion
	}
}
