/*
 * Describes a data source by numeric id, name, URL and an empty flag, and maps these to and from a
 * "data-source" element. The virtual Create, Close and GetNativeObject give subclasses a place to
 * open, close and expose the real source, and the base versions report false or null. FromXml and
 * ToXml are virtual as well, so subclasses can extend the element.
 */
namespace NordeLor
{
    //==============================================================
    public class DataSource : BOXmlObject
    {
        //--------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------
        protected string _strName;
        protected long _lDSID;
        protected string _strURL;
        protected bool _bEmpty;

        //--------------------------------------------------
        // methods...
        //--------------------------------------------------

        // CTor...        
        public DataSource() : this((DataSource)null)    // default ctor...
        {
        } // default ctor...

        // CTor from other DataSource
        public DataSource(DataSource dataSource)
        { // clone ctor...
            // A null source leaves every field at its default: id 0, null name and URL, and empty
            // set to false.
            if (dataSource != null)
            {
                this.DSID = dataSource.DSID;
                this.Name = dataSource.Name;
                this.URL = dataSource.URL;
                this.Empty = dataSource.Empty;
            }
        } // clone ctor...

        // CTor only with ID
        public DataSource(long lDSID)
        {
            // Only the id is set, so name and URL stay null and the flag stays false.
            this.DSID = lDSID;
        }

        // Overridable methods

        // Create data element
        public virtual bool Create()
        {
            return false;
        }

        // Close data element
        public virtual bool Close()
        {
            return false;
        }

        // get native object
        public virtual object GetNativeObject()
        {
            return null;
        }

        // get name...
        public string Name
        {
            get { return this._strName; }
            set { this._strName = value; }
        }


        // get dsid...
        public long DSID
        {
            get { return this._lDSID; }
            set { this._lDSID = value; }
        }


        // get url...
        public string URL
        {
            get { return this._strURL; }
            set { this._strURL = value; }
        }


        // is empty?...
        public bool Empty
        {
            get { return this._bEmpty; }
            set { this._bEmpty = value; }
        }


        // RED...
        public virtual void FromXml(BOXmlInput inp)
        {
            // With BOXmlReader an absent dsid reads as 0 and an absent empty flag reads as false.
            this.DSID = inp.GetLong("dsid");
            this.Name = inp.GetString("name");
            this.URL = inp.GetString("url");
            this.Empty = inp.GetBoolean("empty");
        } // FromXml()


        // WRITE...
        public virtual void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("data-source");
            outp.SetAttr("dsid", this.DSID);
            outp.SetAttr("name", this.Name);
            // BOXmlWriter leaves out a null URL or name, but dsid and empty are always written.
            outp.SetAttr("url", this.URL);
            outp.SetAttr("empty", this.Empty);
            outp.EndElement();
        } // ToXml()

    } // class DataSource
} // namespace NordeLor
