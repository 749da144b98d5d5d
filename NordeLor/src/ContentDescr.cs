/*
 * Holds the rows of a content block and maps them to and from a "content" element whose children
 * are the rows. Reading hands the children to the input's GetObjects, and writing lets each row
 * write its own element inside the content element.
 */
using System.Collections.Generic;
using NordeLor;

namespace NordeLor
{
    //==============================================================
    public class ContentDescr : BOXmlObject
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------
        public ContentDescr()
        {}

        //------------------------------------------------------------
        public ContentDescr(RowDescr[] rows)
        {
            this._rows = rows;
        }

        //--------------------------------------------------------------
        // RED
        //--------------------------------------------------------------
        public void FromXml(BOXmlInput inp)
        {
            List<BOXmlObject> rows = inp.GetObjects();
            if (rows == null)
            {
                // BOXmlReader returns null when the element has no element children, and that case
                // yields an empty array rather than null.
                this._rows = new RowDescr[0];
                return;
            }

            int nLen = rows.Count;
            // An empty but non-null list leaves _rows as it was.
            if (nLen > 0)
            {
                this._rows = new RowDescr[nLen];
                for (int i = 0; i < nLen; i++)
                {
                    // Every child must be mapped to RowDescr, and any other object makes this cast
                    // throw InvalidCastException. Children mapped to array types arrive already
                    // flattened into this list.
                    this._rows[i] = (RowDescr)rows[i];
                }
            }
        }

        //--------------------------------------------------------------
        public RowDescr[] GetRows()
        {
            return this._rows;
        }

        //--------------------------------------------------------------
        public void SetRows(RowDescr[] rows)
        {
            this._rows = rows;
        }

        //--------------------------------------------------------------
        // WRITE
        //--------------------------------------------------------------
        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("content");
            // Null rows still produce an empty content element.
            if (this._rows != null)
            {
                int nLen = this._rows.Length;
                for (int i = 0; i < nLen; i++)
                {
                    this._rows[i].ToXml(outp);
                }
            }
            outp.EndElement();
        }

        //--------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------
        protected RowDescr[] _rows;
    } // class ContentDescr
} // namespace NordeLor
