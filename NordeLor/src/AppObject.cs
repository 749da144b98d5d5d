/*
 * Wraps an application-native object together with either a DocumentInfo or an application type
 * code, plus a data source and a file path set through properties. The virtual members give
 * subclasses hooks for add-in setup and event listening, and the base versions do nothing or
 * return defaults. Listener registration goes through an OfficeInfo, and when the document title
 * is known it is handed to the listener before the listener is registered.
 */
using System;

namespace NordeLor
{
    //--------------------------------------------------------------
    public class AppObject
    {
        //------------------------------------------------------------
        // C'tor
        //------------------------------------------------------------

        public AppObject()
        {}

        //------------------------------------------------------------
        public DataSource DS
        {
            get { return this._dataSource; }
            set { this._dataSource = value; }
        }

        //------------------------------------------------------------
        public string FilePath
        {
            get { return this._strFilePath; }
            set { this._strFilePath = value; }
        }

        //------------------------------------------------------------
        public AppObject(Object nativeObject, DocumentInfo documentInfo)
        {
            // This constructor leaves the type code at AppType.UNKNOWN, and the other constructor
            // leaves the DocumentInfo null.
            this._nativeObject = nativeObject;
            this._documentInfo = documentInfo;
        }

        //------------------------------------------------------------
        public AppObject(Object oNativeObject, int nAppType)
        {
            // The nAppType argument is stored, so GetAppType returns it after this
            // constructor.
            this._nativeObject = oNativeObject;
            this._nAppType = nAppType;
        }

        //------------------------------------------------------------
        public virtual Object GetNativeObject()
        {
            return this._nativeObject;
        }

        //------------------------------------------------------------
        public virtual int GetAppType()
        {
            return _nAppType;
        }

        //------------------------------------------------------------
        public virtual DocumentInfo GetDocumentInfo()
        {
            return this._documentInfo;
        }

        //------------------------------------------------------------
        public virtual Object InitializeAddIn(String addInName)
        {
            // The base version returns a boxed bool false rather than null, so callers testing the
            // result always get a value.
            return false;
        }

        //------------------------------------------------------------
        public virtual void AddDocEventListener(OfficeInfo officeInfo, DocEventListener docEventListener)
        {
            // A null value for either argument makes the call do nothing.
            if (officeInfo != null && docEventListener != null)
            {
                // Without a DocumentInfo, as after the type-code constructor, the listener is
                // registered with whatever title it already has.
                if (this._documentInfo != null)
                {
                    docEventListener.SetTitle(this._documentInfo.Title);
                }
                officeInfo.AddDocEventListener(docEventListener);
            }
        }

        //------------------------------------------------------------
        public virtual void Listen(DocEventListener docEventListener)
        {
        }

        //------------------------------------------------------------
        public virtual void RemoveDocEventListener(OfficeInfo officeInfo, DocEventListener docEventListener)
        {
            // Only the registry is touched here, and the title set on the listener when it was
            // added is left as it is.
            if (officeInfo != null && docEventListener != null)
            {
                officeInfo.RemoveDocEventListener(docEventListener);
            }
        }

        //------------------------------------------------------------
        protected Object    _nativeObject;
        protected DocumentInfo _documentInfo;
        protected DataSource _dataSource;
        protected string _strFilePath;
        /// <summary>
        /// Stays AppType.UNKNOWN unless the type-code constructor sets it, since there is no
        /// setter.
        /// </summary>
        protected int _nAppType = (int)AppType.UNKNOWN;
    } // class AppObject
} // namespace NordeLor
