/*
 * Builds one XmlDocument through a cursor: _elem is the element currently being filled and _elems
 * holds its open ancestors. BeginElement creates an element and hangs it under the current one, or
 * replaces the whole document when no element is open. SetAttr and SetValue write into the current
 * element, and EndElement moves back to the parent. The typed SetAttr overloads turn their values
 * into text and pass it to the string overload, which enforces the rules. Output settings are read
 * only when ToXml serializes, so they can change at any point before that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BWXmlEx
{
    /// <summary>
    /// Builds a document as a tree. BeginElement goes one level deeper and EndElement returns to
    /// the parent through the _elems stack.
    /// </summary>
    public class BWXmlWriter : BWXmlOutput
    {

        #region Constructors
        // Constructors
        public BWXmlWriter()
        {
            _xml = new XmlDocument();
        }

        public BWXmlWriter(bool bIndent)
            : this()
        {
            _indent = bIndent;
        }

        public BWXmlWriter(bool bIndent, bool bStandalone)
            : this(bIndent)
        {
            _standalone = bStandalone;
        }

        /// <summary>
        /// Each constructor chains to the shorter one first, so this one sets indent, standalone
        /// and encoding, and the remaining fields keep their initializers.
        /// </summary>
        public BWXmlWriter(bool bIndent, bool bStandalone, Encoding encoding)
            : this(bIndent, bStandalone)
        {
            _encoding = encoding;
        }
        #endregion

        #region Overrides
        public void BeginElement(string strXMLTag)
        {
            // Child elements also get the default namespace unless a null namespace is passed
            // explicitly.
            BeginElement(strXMLTag, _defaultNamespace);
        }

        public void BeginElement(string strXMLTag, string strNamespace)
        {
            // Pushing the open element before replacing it is what lets EndElement restore it; at
            // top level nothing is pushed, so the stack stays empty while the root is current.
            if (null != _elem)
            {
                _elems.Push(_elem);
            }

            // After _elem is overwritten, elemSub is the parent, or null when a new root is being
            // started.
            XmlElement elemSub = _elem;

            if (strNamespace == null)
            {
                // A null namespace puts the element in no namespace, so under a root in the
                // default namespace it is saved with xmlns="".
                _elem = _xml.CreateElement(strXMLTag);
            }
            else
            {
                _elem = _xml.CreateElement(strXMLTag, strNamespace);
            }

            // A new top-level element clears the whole document first, so only one tree is ever
            // kept.
            if (elemSub == null)
            {
                // This also discards any earlier root and any nodes added to the document through
                // GetXML.
                while (_xml.FirstChild != null)
                    _xml.RemoveChild(_xml.FirstChild);
                _xml.AppendChild(_elem);
            }
            else
            {
                if (elemSub != _elem)
                {
                    elemSub.AppendChild(_elem);
                }
            }
        }

        /// <summary>
        /// Example: BeginElement("a"), BeginElement("b") leaves stack [a] and _elem b; EndElement
        /// gives _elem a with an empty stack, the next gives null, and a third throws.
        /// </summary>
        public void EndElement()
        {
            // Ending the root sets _elem to null, so the next BeginElement starts a new document.
            if (0 == _elems.Count && null == _elem)
            {
                throw new XmlException("Missing 'BeginElement()'.");
            }
            else if (0 == _elems.Count)
            {
                _elem = null;
            }
            else
            {
                // Pop returns the parent that the matching BeginElement pushed.
                _elem = _elems.Pop();
            }
        }

        #endregion

        #region Utility Functions        
        // Utility Functions
        public string GetDefaultNamespace()
        {
            return _defaultNamespace;
        }

        public Encoding GetEncoding()
        {
            return _encoding;
        }

        public bool IsIndent()
        {
            return _indent;
        }

        public bool IsStandalone()
        {
            return _standalone;
        }

        public bool IsWriteXMLDecl()
        {
            return _writeXMLDecl;
        }

        /// <summary>
        /// Returns the live document, so changes made through it appear in later ToXml output.
        /// </summary>
        public XmlDocument GetXML()
        {
            return _xml;
        }

        public void SetAttr(string strAttrName, DateTime dateValue)
        {
            SetAttr(strAttrName, dateValue, null);
        }

        /// <summary>
        /// The MinValue case still goes through the string overload, so a duplicate name throws
        /// before the null value makes it return without writing.
        /// </summary>
        public void SetAttr(string strAttrName, DateTime dateValue, string strNamespace)
        {
            // MinValue counts as no value, so no attribute is written at all.
            if (DateTime.MinValue == dateValue)
            {
                SetAttr(strAttrName, (string)null, strNamespace);
                return;
            }

            // Day and month are padded to two digits so the text matches what GetDate parses, e.g.
            // 2024-03-05.
            int d = dateValue.Day;
            int m = dateValue.Month;
            // The year is not padded, so year 999 gives "999-01-02", which GetDate still splits
            // into three parts.
            string strYear = "" + dateValue.Year;
            string strDay = "" + d;
            if (strDay.Length < 2)
            {
                strDay = "0" + strDay;
            }
            string strMonth = "" + m;
            if (strMonth.Length < 2)
            {
                strMonth = "0" + strMonth;
            }
            SetAttr(strAttrName, strYear + "-" + strMonth + "-" + strDay, strNamespace);
        }

        public void SetAttr(string strAttrName, string strValue)
        {
            SetAttr(strAttrName, strValue, null);
        }

        public void SetAttr(string strAttrName, string strValue, string strNamespace)
        {
            if (_elem == null)
            {
                throw new XmlException("No current XML element.");
            }
            // The duplicate check runs before the null check, so even a null value throws on a
            // name already set.
            if (_elem.GetAttributeNode(strAttrName) != null)
            {
                throw new XmlException("Attribute " + strAttrName + " already set.");
            }

            if (null == strValue)
            {
                return;
            }

            if (strNamespace == null)
            {
                _elem.SetAttribute(strAttrName, strValue);
            }
            else
            {
                // Here the name is used as the local name in the given namespace.
                _elem.SetAttribute(strAttrName, strNamespace, strValue);
            }
        }

        public void SetAttr(string strAttrName, bool bValue)
        {
            SetAttr(strAttrName, bValue, (string)null);
        }

        public void SetAttr(string strAttrName, bool bValue, string strNamespace)
        {
            // These lowercase words are what bool.Parse accepts when the reader's GetBoolean reads
            // them back.
            SetAttr(strAttrName, bValue ? "true" : "false", strNamespace);
        }

        public void SetAttr(string strAttrName, double dValue)
        {
            SetAttr(strAttrName, dValue, (string)null);
        }

        public void SetAttr(string strAttrName, double dValue, string strNamespace)
        {
            // Always two decimals, so 1.005 becomes "1.01" or "1.00" depending on rounding, and
            // precision beyond that is lost.
            SetAttr(strAttrName, dValue.ToString("0.00", CultureInfo.InvariantCulture), strNamespace);
        }

        public void SetAttr(string strAttrName, int nValue)
        {
            SetAttr(strAttrName, nValue, (string)null);
        }

        public void SetAttr(string strAttrName, int nValue, string strNamespace)
        {
            // Invariant culture makes -1234 always "-1234"; the reader's GetInt parses with the
            // current culture.
            SetAttr(strAttrName, nValue.ToString(CultureInfo.InvariantCulture), strNamespace);
        }

        public void SetAttr(string strAttrName, long lValue)
        {
            SetAttr(strAttrName, lValue, (string)null);
        }

        public void SetAttr(string strAttrName, long lValue, string strNamespace)
        {
            SetAttr(strAttrName, lValue.ToString(CultureInfo.InvariantCulture), strNamespace);
        }

        public void SetDefaultNamespace(string strDefaultNamespace)
        {
            _defaultNamespace = strDefaultNamespace;
        }

        public void SetEncoding(Encoding encoding)
        {
            _encoding = encoding;
        }

        public void SetIndent(bool bIndent)
        {
            _indent = bIndent;
        }

        public void SetStandalone(bool bStandalone)
        {
            _standalone = bStandalone;
        }

        public void SetWriteXMLDecl(bool bWriteXMLDecl)
        {
            _writeXMLDecl = bWriteXMLDecl;
        }

        /// <summary>
        /// Each object writes itself at the writer's current position by calling back into it; an
        /// empty list writes nothing and a null list throws.
        /// </summary>
        public void SetObjects(List<BWXmlObject> listXmlObjects)
        {
            foreach (BWXmlObject xmlObj in listXmlObjects)
            {
                xmlObj.ToXml(this);
            }
        }

        public void SetValue(DateTime dateValue)
        {
            if (_elem == null)
            {
                throw new XmlException("No current XML element.");
            }

            if (DateTime.MinValue == dateValue)
            {
                // The element is kept with empty text, whereas SetAttr leaves a MinValue attribute
                // out entirely.
                _elem.InnerText = "";
            }
            else
            {
                // Unlike SetAttr, month and day are not padded here: 5 March 2024 gives
                // "2024-3-5".
                _elem.InnerText = dateValue.Year + "-" + dateValue.Month + "-" + dateValue.Day;
            }
        }

        public void SetValue(string strValue)
        {
            if (_elem == null)
            {
                throw new XmlException("No current XML element.");
            }
            // Setting InnerText replaces all existing children of the element, including child
            // elements already added with BeginElement.
            _elem.InnerText = strValue;
        }

        public void SetValue(bool bValue)
        {
            if (_elem == null)
            {
                throw new XmlException("No current XML element.");
            }
            _elem.InnerText = bValue ? "true" : "false";
        }

        public void SetValue(int nValue)
        {
            if (_elem == null)
            {
                throw new XmlException("No current XML element.");
            }
            // Concatenation formats with the current culture, unlike the invariant culture used by
            // SetAttr for int.
            _elem.InnerText = "" + nValue;
        }

        public string ToXml()
        {
            // The bytes are decoded with the configured encoding, and a leading byte-order mark
            // is dropped.
            MemoryStream outS = new MemoryStream();
            // Passing false keeps the MemoryStream open when the XmlWriter closes, so its bytes
            // can be copied out below.
            ToXml(outS, false);
            byte[] ba = outS.ToArray();
            outS.Close();
            using (StreamReader reader = new StreamReader(new MemoryStream(ba), _encoding, true))
            {
                return reader.ReadToEnd();
            }
        }

        public void ToXml(Stream outStream, bool bCloseOutput)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = _indent;
            // _standalone is never passed on to the settings, so it does not change the output.
            settings.OmitXmlDeclaration = !_writeXMLDecl;
            // The same encoding sets both the bytes written and the encoding named in the
            // declaration.
            settings.Encoding = _encoding;
            // When true, closing the writer also closes outStream.
            settings.CloseOutput = bCloseOutput;
            XmlWriter xmlWriter = XmlWriter.Create(outStream, settings);
            // Saving through the XmlWriter applies the settings above, including whether a
            // declaration is written.
            _xml.Save(xmlWriter);
            xmlWriter.Close();
        }

        /// <summary>
        /// This always closes outStream once the document is written.
        /// </summary>
        public void ToXML(Stream outStream)
        {
            ToXml(outStream, true);
        }

        #endregion

        #region Attributes

        protected XmlElement _elem;

        /// <summary>
        /// Ancestors of _elem, innermost on top; it is empty while the root is current or when no
        /// element is open.
        /// </summary>
        protected Stack<XmlElement> _elems = new Stack<XmlElement>();

        /// <summary>
        /// Read from BWXml.DEFAULT_ENCODING when the writer is built, so changing that static later
        /// affects only writers created afterward.
        /// </summary>
        protected Encoding _encoding = BWXml.DEFAULT_ENCODING;

        protected bool _indent = true;

        protected bool _standalone = true;

        /// <summary>
        /// When false, ToXml leaves out the XML declaration.
        /// </summary>
        protected bool _writeXMLDecl = true;

        /// <summary>
        /// Read from BWXml.DEFAULT_XMLNS when the writer is built; a null here makes
        /// BeginElement(tag) create elements in no namespace.
        /// </summary>
        protected string _defaultNamespace = BWXml.DEFAULT_XMLNS;

        protected XmlDocument _xml;

        #endregion

    }// class BWXmlWriter
}// namespace BWXmlEx
