/*
 * Describes a result set: an optional name, one query and an ordered list of column descriptions,
 * stored as a meta element with query and column children. FromXml rebuilds these parts from the
 * parsed child objects, and ToXml writes them back in that same order.
 */
using System;
using System.Collections.Generic;

namespace NordeLor
{
    public class MetaDescr : BOXmlObject
    {
        protected QueryDescr _query;

        protected ColumnDescr[] _columns;

        protected String _name;

        public MetaDescr()
        {
        }

        public MetaDescr(QueryDescr query, ColumnDescr[] columns)
            : this(query, columns, default(String))
        {
        }

        public MetaDescr(QueryDescr query, ColumnDescr[] columns, String strName)
            : this()
        {
            _query = query;
            _columns = columns;
            _name = strName;
        }

        /// <summary>
        /// Reads the name, then sorts children by type: the last QueryDescr becomes the query, each
        /// ColumnDescr is kept in document order, and other children are ignored.
        /// </summary>
        public void FromXml(BOXmlInput inp)
        {
            _name = inp.GetString("name");
            List<BOXmlObject> objects = inp.GetObjects();
            List<ColumnDescr> listColumns = new List<ColumnDescr>();
            int i;
            for (i = 0; i < objects.Count; i++)
            {
                BOXmlObject boo = objects[i];
                if (boo is QueryDescr)
                {
                    _query = (QueryDescr)boo;
                }
                else if (boo is ColumnDescr)
                {
                    listColumns.Add((ColumnDescr)boo);
                }
            }
            // A meta element without columns leaves _columns null, not an empty array, while
            // _query keeps its previous value when no query child exists.
            _columns = null;
            int nColumns = listColumns.Count;
            if (nColumns > 0)
            {
                _columns = new ColumnDescr[nColumns];
                for (i = 0; i < nColumns; i++)
                {
                    _columns[i] = listColumns[i];
                }
            }
        }

        public ColumnDescr[] GetColumns()
        {
            return _columns;
        }

        public String GetName()
        {
            return _name;
        }

        public QueryDescr GetQuery()
        {
            return _query;
        }

        public void SetColumns(ColumnDescr[] columns)
        {
            _columns = columns;
        }

        public void SetName(String strName)
        {
            _name = strName;
        }

        public void SetQuery(QueryDescr query)
        {
            _query = query;
        }

        /// <summary>
        /// A null query or null columns are left out, so the element may carry nothing but its
        /// name.
        /// </summary>
        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("meta");
            outp.SetAttr("name", _name);
            if (_query != null)
            {
                _query.ToXml(outp);
            }
            if (_columns != null)
            {
                foreach (ColumnDescr column in _columns)
                {
                    column.ToXml(outp);
                }
            }
            outp.EndElement();
        }
    }
}
