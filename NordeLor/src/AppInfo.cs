/*
 * Serves as a base for application adapters, where each document and template operation is virtual
 * and returns null until a derived class overrides it. Besides those operations it stores a name,
 * version, file extension and an integer application type. The public constants give AppType
 * values as plain ints, so they can be compared directly with AType and with the integer type
 * codes elsewhere.
 */
using System;

namespace NordeLor
{
    //==============================================================
    public class AppInfo
    {
        // const
        protected const string STYLE_NAME_HEADER = "CustomStyleHeader";
        /// <summary>
        /// Being protected, the header and body style names are reachable only from this class and
        /// derived classes.
        /// </summary>
        protected const string STYLE_NAME_BODY = "CustomStyleBody";
        /// <summary>
        /// The casts make these integer constants, so switch statements and comparisons against
        /// AType or ActiveDoc.GetAType need no further conversion.
        /// </summary>
        public const int WORD = (int)AppType.TEXT;
        public const int EXCEL = (int)AppType.CALC;
        public const int POWERPOINT = (int)AppType.PRESENTATION;

        //--------------------------------------------------------------
        public virtual DocumentInfo GetDocumentInfo(string strURL)
        {
            // Base implementations return null; a caller must treat null as "not supported" unless
            // a derived class overrides the method.
            return null;
        }

        //--------------------------------------------------------------
        public virtual AppObject CreateDocument(DocumentInfo doc)
        {
            return null;
        }

        //--------------------------------------------------------------
        public virtual AppObject CreateDocument(DocumentInfo doc, TemplateInfo templ)
        {
            // Overloads are overridden separately, so a derived class must override this one too,
            // or calls with a template still return null.
            return null;
        }

        //--------------------------------------------------------------
        public virtual AppObject EditDocument(DocumentInfo doc)
        {
            return null;
        }

        //--------------------------------------------------------------
        public virtual TemplateInfo GetTemplateInfo(string strURL)
        {
            // Like GetDocumentInfo, a null result here means the operation is not supported by
            // this class.
            return null;
        }

        //--------------------------------------------------------------
        public virtual AppObject CreateTemplate(TemplateInfo templ)
        {
            return null;
        }

        //--------------------------------------------------------------
        public virtual AppObject CreateTemplate(TemplateInfo templ, TemplateInfo templTempl)
        {
            // The second TemplateInfo is a separate argument from the template being created.
            return null;
        }

        //--------------------------------------------------------------
        public virtual AppObject EditTemplate(TemplateInfo templ)
        {
            return null;
        }

        //--------------------------------------------------------------
        public virtual UserVariable[] ProvideTemplates()
        {
            // Returns null rather than an empty array, so callers must check for null before
            // iterating.
            return null;
        }

        //--------------------------------------------------------------
        public string Name
        {
            get { return this._name;   }
            set { this._name = value; }
        }

        //--------------------------------------------------------------
        public string Version
        {
            get { return this._version; }
            set { this._version = value; }
        }

        //--------------------------------------------------------------
        public string Extension
        {
            get { return this._extension; }
            set { this._extension = value; }
        }

        //--------------------------------------------------------------
        public int AType
        {
            // Any int is accepted, not only AppType values.
            get { return this._atype; }
            set { this._atype = value; }
        }

        //--------------------------------------------------------------
        protected string _name;
        /// <summary>
        /// Derived classes can assign these fields directly, bypassing the properties.
        /// </summary>
        protected string _extension;
        protected string _version;
        /// <summary>
        /// Starts at 100, the same default used by ActiveDoc and AppObject.
        /// </summary>
        protected int _atype = (int)AppType.UNKNOWN;
    } // class AppInfo
} // namespace NordeLor
