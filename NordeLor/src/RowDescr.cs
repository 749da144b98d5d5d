/*
 * Holds one result row as an ordered array of values, read from and written to a row element whose
 * children are value descriptions; OfficeInfo.PrepareDataSource reads these rows to write CSV
 * lines.
 */
using System.Collections.Generic;

namespace NordeLor
{
    public class RowDescr : BOXmlObject
    {
        protected ValueDescr[] _aValues;

        public RowDescr()
        {
        }

        public RowDescr(ValueDescr[] aValues)
        {
            _aValues = aValues;
        }

        /// <summary>
        /// When the input has no child list the row gets an empty array, but an empty list leaves
        /// _aValues unchanged, which is null for a new instance. Every child must be a ValueDescr,
        /// or the cast throws.
        /// </summary>
        public void FromXml(BOXmlInput inp)
        {
            List<BOXmlObject> objects = inp.GetObjects();
            if (objects == null)
            {
                _aValues = new ValueDescr[0];
                return;
            }
            int nObjects = objects.Count;
            if (nObjects > 0)
            {
                _aValues = new ValueDescr[nObjects];
                for (int i = 0; i < nObjects; i++)
                {
                    _aValues[i] = (ValueDescr)(objects[i]);
                }
            }
        }

        public ValueDescr[] GetValues()
        {
            return _aValues;
        }

        public void SetValues(ValueDescr[] aValues)
        {
            _aValues = aValues;
        }

        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("row");
            if (_aValues != null)
            {
                foreach (ValueDescr vd in _aValues)
                {
                    vd.ToXml(outp);
                }
            }
            outp.EndElement();
        }
    }
}
