/*
 * Wraps the text of a query and stores it as the qtext attribute of a query element; MetaDescr
 * holds one of these and writes it inside its meta element.
 */
using System;
using System.Text;

namespace NordeLor
{
    public class QueryDescr : BOXmlObject
    {
        protected String _strQText;

        public QueryDescr()
            : this(default(QueryDescr))
        {
        }

        /// <summary>
        /// Copies the text of another instance; null gives an instance whose text is null.
        /// </summary>
        public QueryDescr(QueryDescr queryDescr)
        {
            if (queryDescr != null)
            {
                SetQText(queryDescr.GetQText());
            }
        }

        public QueryDescr(String strQText)
            : this()
        {
            _strQText = strQText;
        }

        public String GetQText()
        {
            return _strQText;
        }

        public void SetQText(String strQText)
        {
            _strQText = strQText;
        }

        public void FromXml(BOXmlInput inp)
        {
            _strQText = inp.GetString("qtext");
        }

        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("query");
            outp.SetAttr("qtext", _strQText);
            outp.EndElement();
        }
    }
}
