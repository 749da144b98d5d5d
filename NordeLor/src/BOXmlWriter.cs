/*
 * Builds an XmlDocument through a cursor-style API and serializes it. BeginElement creates an
 * element under the current one and pushes that parent onto a stack. SetAttr and SetValue act on
 * the current element, and EndElement pops back to the parent, so calls must nest as they would in
 * the XML text. Objects write themselves by calling these methods in their ToXml, and SetObjects
 * does this for a list at the current position. ToXml then saves the document with the indent,
 * declaration and encoding settings held in the fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace NordeLor
{
    //==============================================================
    public class BOXmlWriter : BOXmlOutput
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------
        public BOXmlWriter()
        {
            this.Xml = new XmlDocument();
        }


        // ctor...
        public BOXmlWriter(bool bIndent)
            : this()
        {
            this.Indent = bIndent;
        }


        // ctor...
        public BOXmlWriter(bool bIndent, bool bStandalone)
            : this(bIndent)
        {
            this.Standalone = bStandalone;
        }


        // ctor...
        public BOXmlWriter(bool bIndent, bool bStandalone, System.Text.Encoding encoding)
            : this(bIndent, bStandalone)
        {
            this.m_Encoding = encoding;
        }


        // begin element... (no attached namespace)
        public void BeginElement(string strXMLTag)
        {
            // Elements without an explicit namespace get DefaultNamespace. Setting that to null
            // through SetDefaultNamespace creates them with no namespace.
            this.BeginElement(strXMLTag, this.DefaultNamespace);
        }


        // begin element... (with attached namespace)
        public void BeginElement(string strXMLTag, String strNamespace)
        {
            if (this.Elem != null)
            {
                // The stack holds every open ancestor, while the current element itself lives in
                // Elem.
                this.Elems.Push(this.Elem);
            }

            XmlElement parent = this.Elem;
            this.Elem = (strNamespace == null
                        ? this.Xml.CreateElement(strXMLTag)
                        : this.Xml.CreateElement(strXMLTag, strNamespace));

            // A new top-level element clears the whole document first, so each top-level
            // BeginElement starts a fresh document and any earlier content is lost.
            if (parent == null)
            {
                // remove all children of doc...
                while (this.Xml.FirstChild != null)
                {
                    this.Xml.RemoveChild(this.Xml.FirstChild);
                }
                this.Xml.AppendChild(this.Elem);
            }
            else if (!parent.Equals(this.Elem))
            {
                // move to new child element...
                parent.AppendChild(this.Elem);
            }
        }


        // end element...
        public void EndElement()
        {
            // Throws only when nothing is open at all. Closing the root leaves Elem null and the
            // stack empty.
            if (this.Elems.Count == 0 && this.Elem == null)
            {
                throw new XmlException("Missing 'BeginElement()'.");
            }
            if (this.Elems.Count == 0)
            {
                // This closes the root, and later SetAttr calls throw until another BeginElement
                // is made.
                this.Elem = null;
            }
            else
            {
                this.Elem = this.Elems.Pop();
            }
        }


        // get default namespace...
        public string GetDefaultNamespace()
        {
            return this.DefaultNamespace;
        }


        // set encoding...
        public System.Text.Encoding GetEncoding()
        {
            return this.m_Encoding;
        }


        // get indent...
        public bool IsIndent()
        {
            return this.Indent;
        }


        // get standalone...
        public bool IsStandalone()
        {
            return this.Standalone;
        }


        // get write xml declaration...
        public bool IsWriteXMLDecl()
        {
            return this.WriteXMLDecl;
        }


        // get xml (the XmlDocument object)...
        public XmlDocument GetXML()
        {
            return this.Xml;
        }


        // set date attribute... (no attached namespace)
        public void SetAttr(String strAttrName, DateTime dateValue)
        {
            SetAttr(strAttrName, dateValue, null);
        }


        // set date attribute...
        public void SetAttr(String strAttrName, DateTime dateValue, String strNamespace)
        {
            // A MinValue date writes no attribute, which matches BOXmlReader.GetDate returning
            // MinValue for a missing one.
            if (DateTime.MinValue == dateValue)
            {
                this.SetAttr(strAttrName, null, strNamespace);
                return;
            }

            int nDay = dateValue.Day;
            int nMonth = dateValue.Month;
            string sYear = "" + dateValue.Year;
            string sDay = "" + nDay;
            // Day and month are padded to two digits but the year is not, so year 5, month 3 and
            // day 7 give "5-03-07".
            sDay = (sDay.Length < 2 ? "0" + sDay : sDay);
            string sMonth = "" + nMonth;
            sMonth = (sMonth.Length < 2 ? "0" + sMonth : sMonth);

            this.SetAttr(strAttrName, sYear + "-" + sMonth + "-" + sDay, strNamespace);
        }


        // set string attribute... (no attached namespace)
        public void SetAttr(String strAttrName, string strValue)
        {
            this.SetAttr(strAttrName, strValue, null);
        }


        // set string attribute...
        public void SetAttr(String strAttrName, string strValue, String strNamespace)
        {
            if (this.Elem == null)
            {
                throw new XmlException("No current XML element.");
            }


            // The duplicate check runs before the null check, so passing null for an attribute
            // that already exists still throws.
            if (this.Elem.GetAttributeNode(strAttrName) != null)
            {
                throw new XmlException("Attribute " + strAttrName + " already set.");
            }

            // Null values, including a MinValue date, leave the attribute absent, while an empty
            // string writes an empty attribute.
            if (strValue == null)
            {
                return;
            }
            if (strNamespace == null)
            {
                this.Elem.SetAttribute(strAttrName, strValue);
            }
            else
            {
                // This overload takes the local name, the namespace URI and the value.
                this.Elem.SetAttribute(strAttrName, strNamespace, strValue);
            }
        }


        // set boolean attribute... (no attached namespace)
        public void SetAttr(String strAttrName, bool bValue)
        {
            this.SetAttr(strAttrName, bValue, null);
        }


        // set boolean attribute...
        public void SetAttr(String strAttrName, bool bValue, String strNamespace)
        {
            // Writes lower-case "true" and "false", which bool.Parse in BOXmlReader reads back.
            this.SetAttr(strAttrName, (bValue ? "true" : "false"), strNamespace);
        }


        // set double attribute... (no attached namespace)
        public void SetAttr(String strAttrName, double dValue)
        {
            this.SetAttr(strAttrName, dValue, null);
        }

        // set double attribute...
        public void SetAttr(String strAttrName, double dValue, String strNamespace)
        {
            // Concatenation formats with the current culture, so the decimal separator depends on
            // it, as does double.Parse on reading.
            this.SetAttr(strAttrName, "" + dValue, strNamespace);
        }

        // set int attribute... (no attached namespace)
        public void SetAttr(String strAttrName, int nValue)
        {
            this.SetAttr(strAttrName, nValue, null);
        }


        // set int attribute...
        public void SetAttr(String strAttrName, int nValue, String strNamespace)
        {
            this.SetAttr(strAttrName, "" + nValue, strNamespace);
        }


        // set long attribute... (no attached namespace)
        public void SetAttr(String strAttrName, long lValue)
        {
            this.SetAttr(strAttrName, lValue, null);
        }


        // set int attribute...
        public void SetAttr(String strAttrName, long lValue, String strNamespace)
        {
            this.SetAttr(strAttrName, "" + lValue, strNamespace);
        }


        // set default namespace...
        public void SetDefaultNamespace(String strDefaultNamespace)
        {
            this.DefaultNamespace = strDefaultNamespace;
        }


        // set encoding...
        public void SetEncoding(System.Text.Encoding encoding)
        {
            this.m_Encoding = encoding;
        }


        // set indent...
        public void SetIndent(bool bIndent)
        {
            this.Indent = bIndent;
        }


        // set standalone...
        public void SetStandalone(bool bStandalone)
        {
            this.Standalone = bStandalone;
        }


        // set write xml declaration...
        public void SetWriteXMLDecl(bool bWriteXMLDecl)
        {
            this.WriteXMLDecl = bWriteXMLDecl;
        }


        // set elements...
        public void SetObjects(List<BOXmlObject> listXmlObjects)
        {
            // Each object opens its own element under the current one, and nothing is written for
            // the list itself.
            foreach(BOXmlObject o in listXmlObjects)
            {
                o.ToXml(this);
            }
        }

        // set element value... 
        private void SetElemVal(XmlElement elem, String val)
        {
            // SetValue calls fail here when no element is open.
            if (this.Elem == null)
            {
                throw new XmlException("No current XML element.");
            }

            // XmlNodes are *text* blocks wedged inside elements. We don't actually want to
            // *append* new text nodes to an element -- we need to replace an existing text
            // node if present...
            bool bAssigned = false;
            // An element may already hold several text nodes. The first one takes the value and
            // the rest are emptied, so the element's text equals val.
            if (this.Elem.HasChildNodes)
            {
                XmlNodeList children = this.Elem.SelectNodes("text()");

                foreach (XmlNode child in children)
                {
                    if (!bAssigned)
                    {
                        child.InnerText = val;
                        bAssigned = true;
                    }
                    else
                    {
                        child.InnerText = "";
                    }
                }
            }
            if (!bAssigned)
            {
                // This is reached only when the element had no text child, so repeated SetValue
                // calls do not pile up text nodes.
                this.Elem.AppendChild(this.Xml.CreateTextNode(val));
            }
        }


        // set date value...
        public void SetValue(DateTime dateValue)
        {
            if (DateTime.MinValue == dateValue)
            {
                // MinValue clears the text instead of writing a date.
                SetElemVal(this.Elem, "");
                return;
            }
            // Unlike the date attribute, month and day are not zero-padded here, and
            // BOXmlReader.GetDate accepts both forms.
            SetElemVal(this.Elem, dateValue.Year + "-" + dateValue.Month + "-" + dateValue.Day);
        }


        // set string value... 
        public void SetValue(string strValue)
        {
            SetElemVal(this.Elem, strValue);
        }


        // set boolean value... 
        public void SetValue(bool bValue)
        {
            SetElemVal(this.Elem, bValue ? "true" : "false");
        }


        // set int value... 
        public void SetValue(int nValue)
        {   SetElemVal(this.Elem, "" + nValue);
        }


        // converts object to XML (String)... (doesn't rethrow parser exception)
        public string ToXml()
        {
            MemoryStream outBytes = new MemoryStream();
            // The stream is left open so that it can be rewound and read below.
            ToXml(outBytes, false);

            // The bytes are decoded with the writer's encoding, and a leading byte-order mark is
            // skipped.
            outBytes.Position = 0;
            StreamReader reader = new StreamReader(outBytes, this.m_Encoding, true);
            string strXml = reader.ReadToEnd();
            reader.Close();
            outBytes.Close();
            return strXml;
        }


        // converts object to XML... (doesn't rethrow parser exception)
        public void ToXml(Stream outStream, bool bCloseOutput)
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = this.Indent;
            // Settings are taken from the fields at call time, so setters called before ToXml take
            // effect.
            xws.OmitXmlDeclaration = !WriteXMLDecl;
            // The bytes are encoded with m_Encoding, which is ISO-8859-1 unless changed.
            xws.Encoding = this.m_Encoding;
            xws.CloseOutput = bCloseOutput;

            XmlWriter xmlw = XmlWriter.Create(outStream, xws);
            Xml.Save(xmlw);
            // Closing the XmlWriter flushes the output, and the underlying stream is closed only
            // when bCloseOutput is true.
            xmlw.Close();
        }


        // converts object to XML... (doesn't rethrow parser exception)
        public void ToXML(Stream outStream)
        {
            // This variant always closes the caller's stream.
            this.ToXml(outStream, true);
        }

        // Properties...
        protected XmlElement Elem;
        /// <summary>
        /// Holds the open ancestors of Elem, with the innermost on top.
        /// </summary>
        protected Stack<XmlElement> Elems = new Stack<XmlElement>();
        /// <summary>
        /// Copied from BOXML.DefaultEncoding when the writer is created.
        /// </summary>
        protected System.Text.Encoding m_Encoding = BOXML.DefaultEncoding;
        protected bool Indent = true;
        protected bool Standalone = true;
        protected bool WriteXMLDecl = true;
        protected String DefaultNamespace = BOXML.DefaultXmlns;
        protected XmlDocument Xml;
    } // class BOXmlWriter
} // namespace NordeLor
