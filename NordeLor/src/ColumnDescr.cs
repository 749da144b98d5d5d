/*
 * Describes one table column by name, type code, precision and scale, and maps it to and from a
 * "column" element with one attribute per field. FromXml reads the element the input currently
 * points at. ToXml opens, fills and closes its own element, so columns can be written one after
 * another under a parent.
 */
using NordeLor;

namespace NordeLor
{
    //==============================================================
    public class ColumnDescr : BOXmlObject
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------
        public ColumnDescr()
        {}

        //------------------------------------------------------------
        public ColumnDescr(string strName, int nColType, int nPrecision, int nScale)
        {
            this._strName = strName;
            this._nColType = nColType;
            this._nPrecision = nPrecision;
            this._nScale = nScale;
        }

        //--------------------------------------------------------------
        // RED
        //--------------------------------------------------------------
        public void FromXml(BOXmlInput inp)
        {
            // An absent name reads as null.
            this._strName = inp.GetString("name");
            // With BOXmlReader an absent coltype reads as 0, not the -1 that a default-constructed
            // instance starts with, and an absent precision or scale also reads as 0.
            this._nColType = inp.GetInt("coltype");
            this._nPrecision = inp.GetInt("precision");
            this._nScale = inp.GetInt("scale");
        }

        //------------------------------------------------------------
        public string GetName()
        {
            return this._strName;
        }

        //------------------------------------------------------------
        public int GetPrecision()
        {
            return this._nPrecision;
        }

        //------------------------------------------------------------
        public int GetScale()
        {
            return this._nScale;
        }

        //------------------------------------------------------------
        public int GetColType()
        {
            return this._nColType;
        }

        //------------------------------------------------------------
        public void SetName(string strName)
        {
            this._strName = strName;
        }

        //------------------------------------------------------------
        public void SetPrecision(int nPrecision)
        {
            this._nPrecision = nPrecision;
        }

        //------------------------------------------------------------
        public void SetScale(int nScale)
        {
            this._nScale = nScale;
        }

        //------------------------------------------------------------
        public void SetColType(int nColType)
        {
            this._nColType = nColType;
        }

        //--------------------------------------------------------------
        // WRITE
        //--------------------------------------------------------------
        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("column");
            // BOXmlWriter leaves out a null name, but the three numbers are always written, so a
            // default instance writes coltype="-1".
            outp.SetAttr("name", this._strName);
            outp.SetAttr("coltype", this._nColType);
            outp.SetAttr("precision", this._nPrecision);
            outp.SetAttr("scale", this._nScale);
            outp.EndElement();
        }

        //--------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------
        protected string _strName;
        protected int _nPrecision;
        protected int _nScale;
        /// <summary>
        /// Default-constructed columns report -1 from GetColType until SetColType or FromXml
        /// replaces it.
        /// </summary>
        protected int _nColType = -1;
    } // class ColumnDescr
} // namespace NordeLor
