/*
 * Holds a document's metadata, flags, identifiers, attached variables, sheets, template reference
 * and optional binary content, and converts it to and from a document-info XML element.
 * GetDocumentInfo registers which element name maps to which class, parses the stream and casts
 * the reader's first object to DocumentInfo. FromXml fills the fields from attributes and sorts
 * nested objects by their runtime type. ToXml writes the fields as attributes, nested objects as
 * child elements and the binary content as Base64 element text. GetXmlString and the Xml property
 * turn that output into a string, and errors in both static and string helpers are logged through
 * Office and end as a null result.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace NordeLor
{
    public class DocumentInfo : BOXmlObject
    {
        /// <summary>
        /// Integer forms of the DocType values, matching the int type of DocumentType and of the
        /// document-type attribute.
        /// </summary>
        public const int DOCTYPE_WORD = (int)DocType.TEXT;
        public const int DOCTYPE_EXCEL = (int)DocType.CALC;
        public const int DOCTYPE_MSO_WORD = (int)DocType.TEXT_MS;
        public const int DOCTYPE_MSO_EXCEL = (int)DocType.CALC_MS;
        // native office objects
        protected object _oNativeObject;

        /// <summary>
        /// Set only through the URL constructors and not written by ToXml.
        /// </summary>
        protected string _strURL;
        protected string _strTitle;
        protected string _strAuthor;
        protected string _strTheme;
        protected string _strKeywords;
        protected string _strDescription;
        protected string _strExt;
        protected string _strTag;
        /// <summary>
        /// Both dates default to the time of construction; FromXml keeps that value when the
        /// attribute is missing, empty or cannot be parsed.
        /// </summary>
        protected DateTime _creationDate = DateTime.Now;
        protected DateTime _modifyDate = DateTime.Now;
        /// <summary>
        /// Raw content; in XML it travels as Base64 text inside the document-info element.
        /// </summary>
        protected byte[] _baBinary;

        protected int _nDocumentType;

        protected string _strDocumentRealisation;

        protected bool _bReadOnly;
        protected bool _bDirectPrint;
        protected string _strDocID;
        protected string _strPaID;
        protected string _strDPaID;
        /// <summary>
        /// OfficeInfo.PutNewDocID uses this value as the key to find a document event listener.
        /// </summary>
        protected long _lSearchID;
        /// <summary>
        /// FromXml rebuilds these three arrays only when the input has a child list, and replaces
        /// TplRef and CInfo only when such children are present.
        /// </summary>
        protected UserVariable[] _aUserVariables;
        protected SelVariable[] _aSelVariables;
        protected SSheet[] _aSSheets;
        protected TemplateRef _tplRef;
        protected CustomInfo _cInfo;

        //
        // static utility methods
        //
        public static DocumentInfo GetDocumentInfo(Stream stream)
        {
            DocumentInfo result = null;
            try
            {
                BOXmlReader r = new BOXmlReader();
                // Each mapping ties an element name to its class, so nested elements such as
                // ssheet or template can be told apart by type in FromXml.
                r.Map("document-info", System.Type.GetType("NordeLor.DocumentInfo"));
                r.Map("user-variable", System.Type.GetType("NordeLor.UserVariable"));
                r.Map("sel-variable", System.Type.GetType("NordeLor.SelVariable"));
                r.Map("ssheet", System.Type.GetType("NordeLor.SSheet"));
                r.Map("selresult", System.Type.GetType("NordeLor.SelResult"));
                r.Map("template", System.Type.GetType("NordeLor.TemplateRef"));
                r.Map("template-info", System.Type.GetType("NordeLor.TemplateInfo"));
                r.Map("custom-info", System.Type.GetType("NordeLor.CustomInfo"));
                r.SetXML(r.ParseXML(stream, false));
                // Closed here, so the caller must not reuse the stream after a successful call.
                stream.Close();
                // Only the first top-level object is used; an empty result or a root of another
                // type raises an exception, which the catch turns into a logged null.
                result = (DocumentInfo)r.GetObjects()[0];
            }
            catch (Exception e)
            {
                Office.LogError("DocumentInfo.GetDocumentInfo", e);
            }
            return result;
        }

        public string GetXmlString()
        {
            string result = null;
            try
            {
                BOXmlWriter w = new BOXmlWriter();
                // Fields are written into the writer first and serialized into memory afterwards.
                ToXml(w);
                MemoryStream memoryStream = new MemoryStream();
                w.ToXML(memoryStream);
                // Bytes are decoded as ISO-8859-1, so each byte maps to exactly one character; any
                // failure on the way is logged and null is returned.
                result = Encoding.GetEncoding("iso-8859-1").GetString(memoryStream.ToArray());
                memoryStream.Close();
            }
            catch (Exception e)
            {
                Office.LogError("DocumentInfo.GetXmlString", e);
            }
            return result;
        }

        /// <summary>
        /// Chains to the copy constructor with null, so only the field initializers apply: both
        /// dates are set to now and everything else is default.
        /// </summary>
        public DocumentInfo()
            : this(default(DocumentInfo))
        {
        }

        /// <summary>
        /// Copies values one by one through the properties; arrays, Binary, TplRef and CInfo are
        /// copied as references, so both instances share the same objects.
        /// </summary>
        public DocumentInfo(DocumentInfo documentInfo)
        {
            if (documentInfo != null)
            {
                this.Title = documentInfo.Title;
                this.Theme = documentInfo.Theme;
                this.Keywords = documentInfo.Keywords;
                this.Description = documentInfo.Description;
                this.Author = documentInfo.Author;
                this.Ext = documentInfo.Ext;
                this.CreationDate = documentInfo.CreationDate;
                this.ModifyDate = documentInfo.ModifyDate;
                this.Binary = documentInfo.Binary;
                this.DocumentType = documentInfo.DocumentType;
                this.DocumentRealisation = documentInfo.DocumentRealisation;
                this.ReadOnly = documentInfo.ReadOnly;
                this.DirectPrint = documentInfo.DirectPrint;
                this.DocID = documentInfo.DocID;
                this.PaID = documentInfo.PaID;
                this.DPaID = documentInfo.DPaID;
                this.SearchID = documentInfo.SearchID;
                this.UserVariables = documentInfo.UserVariables;
                this.SSheets = documentInfo.SSheets;
                this.TplRef = documentInfo.TplRef;
                this.CInfo = documentInfo.CInfo;
            }
        }

        public DocumentInfo(string strURL)
            : this()
        {
            this._strURL = strURL;
        }

        public DocumentInfo(string strURL, object oNativeObject)
            : this(strURL)
        {
            this._oNativeObject = oNativeObject;
        }

        public string Title
        {
            get
            {
                return _strTitle;
            }
            set
            {
                _strTitle = value;
            }
        }

        /// <summary>
        /// Serialized anew on every read, and null when serialization fails.
        /// </summary>
        public string Xml
        {
            get
            {
                return GetXmlString();
            }
        }

        public string Author
        {
            get
            {
                return _strAuthor;
            }
            set
            {
                _strAuthor = value;
            }
        }

        public string Theme
        {
            get
            {
                return _strTheme;
            }
            set
            {
                _strTheme = value;
            }
        }

        public string Keywords
        {
            get
            {
                return _strKeywords;
            }
            set
            {
                _strKeywords = value;
            }
        }

        public string Description
        {
            get
            {
                return _strDescription;
            }
            set
            {
                _strDescription = value;
            }
        }

        public string Ext
        {
            get
            {
                return _strExt;
            }
            set
            {
                _strExt = value;
            }
        }

        public string Tag
        {
            get
            {
                return _strTag;
            }
            set
            {
                _strTag = value;
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return _creationDate;
            }
            set
            {
                _creationDate = value;
            }
        }

        public DateTime ModifyDate
        {
            get
            {
                return _modifyDate;
            }
            set
            {
                _modifyDate = value;
            }
        }

        public byte[] Binary
        {
            get
            {
                return _baBinary;
            }
            set
            {
                _baBinary = value;
            }
        }

        public int DocumentType
        {
            get
            {
                return _nDocumentType;
            }
            set
            {
                _nDocumentType = value;
            }
        }

        public string DocumentRealisation
        {
            get
            {
                return _strDocumentRealisation;
            }
            set
            {
                _strDocumentRealisation = value;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _bReadOnly;
            }
            set
            {
                _bReadOnly = value;
            }
        }

        public bool DirectPrint
        {
            get
            {
                return _bDirectPrint;
            }
            set
            {
                _bDirectPrint = value;
            }
        }

        public string DocID
        {
            get
            {
                return _strDocID;
            }
            set
            {
                _strDocID = value;
            }
        }

        public string PaID
        {
            get
            {
                return _strPaID;
            }
            set
            {
                _strPaID = value;
            }
        }

        public string DPaID
        {
            get
            {
                return _strDPaID;
            }
            set
            {
                _strDPaID = value;
            }
        }

        public long SearchID
        {
            get
            {
                return _lSearchID;
            }
            set
            {
                _lSearchID = value;
            }
        }

        public UserVariable[] UserVariables
        {
            get
            {
                return _aUserVariables;
            }
            set
            {
                _aUserVariables = value;
            }
        }

        public SelVariable[] SelVariables
        {
            get
            {
                return _aSelVariables;
            }
            set
            {
                _aSelVariables = value;
            }
        }

        public SSheet[] SSheets
        {
            get
            {
                return _aSSheets;
            }
            set
            {
                _aSSheets = value;
            }
        }

        public TemplateRef TplRef
        {
            get
            {
                return _tplRef;
            }
            set
            {
                _tplRef = value;
            }
        }

        public CustomInfo CInfo
        {
            get
            {
                return _cInfo;
            }
            set
            {
                _cInfo = value;
            }
        }

        public virtual void FromXml(BOXmlInput inp)
        {
            _strTitle = inp.GetString("title");
            _strAuthor = inp.GetString("author");
            _strTheme = inp.GetString("theme");
            _strKeywords = inp.GetString("keywords");
            _strDescription = inp.GetString("description");
            _strExt = inp.GetString("ext");
            _strTag = inp.GetString("tag");
            string strCreationDate = inp.GetString("creation-date");
            // Missing or empty dates are skipped so the constructor's time stays; on a parse
            // failure the raw text is logged twice, once alone and once with the error, and the
            // old value also stays.
            if (!"".Equals(strCreationDate) && strCreationDate != null)
            {
                try
                {
                    this._creationDate = DateTime.Parse(strCreationDate);
                }
                catch (Exception e)
                {
                    Office.Log(strCreationDate);
                    Office.LogError("DocumentInfo.FromXml, strCreationDate: " + strCreationDate, e);
                }
            }

            string strModificationDate = inp.GetString("modify-date");
            if (!"".Equals(strModificationDate) && strModificationDate != null)
            {
                try
                {
                    this._modifyDate = DateTime.Parse(strModificationDate);
                }
                catch (Exception e)
                {
                    Office.LogError("DocumentInfo.FromXml, strModificationDate: " + strModificationDate, e);
                }
            }

            _nDocumentType = inp.GetInt("document-type");
            _strDocumentRealisation = inp.GetString("document-realisation");
            _bReadOnly = inp.GetBoolean("readonly");
            _bDirectPrint = inp.GetBoolean("direct-print");
            _strDocID = inp.GetString("docid");
            _strPaID = inp.GetString("paid");
            _strDPaID = inp.GetString("dpaid");
            _lSearchID = inp.GetLong("searchid");
            // When objects is null, the arrays and references keep their previous values.
            List<BOXmlObject> objects = inp.GetObjects();
            if (objects != null)
            {
                List<SSheet> sheetsListObjects = new List<SSheet>();
                List<UserVariable> userVarListObjects = new List<UserVariable>();
                List<SelVariable> selVarListObjects = new List<SelVariable>();
                for (int i = 0; i < objects.Count; i++)
                {
                    BOXmlObject boxmlObject = objects[i];
                    // Repeated template or custom-info children overwrite each other, so the last
                    // one wins; children of unlisted types are ignored.
                    if (boxmlObject is TemplateRef)
                    {
                        TplRef = (TemplateRef)boxmlObject;
                    }
                    else if (boxmlObject is CustomInfo)
                    {
                        CInfo = (CustomInfo)boxmlObject;
                    }
                    else if (boxmlObject is SSheet)
                    {
                        sheetsListObjects.Add((SSheet)boxmlObject);
                    }
                    else if (boxmlObject is UserVariable)
                    {
                        userVarListObjects.Add((UserVariable)boxmlObject);
                    }
                    else if (boxmlObject is SelVariable)
                    {
                        selVarListObjects.Add((SelVariable)boxmlObject);
                    }
                }
                // Each array is cleared before it is rebuilt, so a category with no children
                // becomes null rather than an empty array, and document order is kept.
                _aSSheets = null;
                int nSheets = sheetsListObjects.Count;
                if (nSheets > 0)
                {
                    this._aSSheets = new SSheet[nSheets];
                    for (int i = 0; i < nSheets; i++)
                    {
                        this._aSSheets[i] = sheetsListObjects[i];
                    }
                }
                this._aUserVariables = null;
                int nUserVariables = userVarListObjects.Count;
                if (nUserVariables > 0)
                {
                    this._aUserVariables = new UserVariable[nUserVariables];
                    for (int i = 0; i < nUserVariables; i++)
                    {
                        this._aUserVariables[i] = userVarListObjects[i];
                    }
                }
                this._aSelVariables = null;
                int nSelVariables = selVarListObjects.Count;
                if (nSelVariables > 0)
                {
                    this._aSelVariables = new SelVariable[nSelVariables];
                    for (int i = 0; i < nSelVariables; i++)
                    {
                        this._aSelVariables[i] = selVarListObjects[i];
                    }
                }
            }
            // Element text is taken as Base64; a null value leaves _baBinary untouched, and
            // malformed text throws a FormatException out of FromXml, since nothing here catches
            // it.
            string strBinary = inp.GetValue();
            if (strBinary != null)
            {
                this._baBinary = Convert.FromBase64String(strBinary);
            }
        }

        public virtual void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("document-info");
            outp.SetAttr("title", this._strTitle);
            outp.SetAttr("author", this._strAuthor);
            outp.SetAttr("theme", this._strTheme);
            outp.SetAttr("keywords", this._strKeywords);
            outp.SetAttr("description", this._strDescription);
            outp.SetAttr("ext", this._strExt);
            outp.SetAttr("tag", this._strTag);
            string strCreationDate = null;
            string strModifyDate = null;
            try
            {
                // Dates are written to the second with no time zone or fraction; FromXml reads
                // them back with DateTime.Parse, so fractional seconds are lost on a round trip.
                strCreationDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", this._creationDate);
                strModifyDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", this._modifyDate);
            }
            catch (Exception e)
            {
                Office.LogError("DocumentInfo.ToXml", e);
            }
            // If formatting failed, these attributes receive null.
            outp.SetAttr("creation-date", strCreationDate);
            outp.SetAttr("modify-date", strModifyDate);
            outp.SetAttr("document-type", this._nDocumentType);
            outp.SetAttr("document-realisation", this._strDocumentRealisation);
            outp.SetAttr("readonly", this._bReadOnly);
            outp.SetAttr("direct-print", this._bDirectPrint);
            outp.SetAttr("docid", this._strDocID);
            outp.SetAttr("paid", this._strPaID);
            outp.SetAttr("dpaid", this._strDPaID);
            outp.SetAttr("searchid", this._lSearchID);

            // Children follow in a fixed order: template, custom info, sheets, user variables,
            // selection variables; FromXml classifies them by type, so it does not depend on this
            // order.
            if (_tplRef != null)
            {
                _tplRef.ToXml(outp);
            }

            if (_cInfo != null)
            {
                _cInfo.ToXml(outp);
            }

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
            // Null or empty content adds no element text.
            if (_baBinary != null && _baBinary.Length > 0)
            {
                String strBinary = null;
                strBinary = Convert.ToBase64String(_baBinary);
                outp.SetValue(strBinary);
            }
            outp.EndElement();
        }
    }
}
