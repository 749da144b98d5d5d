/*
 * Pairs a DocumentInfo with an event name for a document event. Both references are fixed at
 * construction and exposed only through read-only properties.
 */
namespace NordeLor
{
    //==============================================================
    public class DocEvent
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------
        public DocEvent(DocumentInfo documentInfo, string strEventName)
        {
            // Neither argument is checked, so either property can return null.
            this._documentInfo = documentInfo;
            this._strEventName = strEventName;
        }

        //--------------------------------------------------------------
        // DocumentInfo property
        public DocumentInfo DocInfo
        {
            get { return this._documentInfo; }
        }

        //--------------------------------------------------------------
        // Name property
        public string EventName
        {
            get { return this._strEventName; }
        }

        //--------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------
        protected DocumentInfo  _documentInfo;
        protected string _strEventName;
    } // class DocEvent
} // namespace NordeLor
