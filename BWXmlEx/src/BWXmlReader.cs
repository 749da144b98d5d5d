/*
 * Turns a parsed XML document into BWXmlObject instances by mapping element tags to types. Callers
 * register tags with Map, load a document through ParseXML or SetXML, then call GetObjects. At top
 * level GetObjects takes the root element, and below that the children of the current element. For
 * each one, SetElement makes the element current and creates an instance, whose FromXml pulls
 * attributes through GetString and the typed getters and children through a nested GetObjects.
 * Elem and Obj form the shared cursor that these calls move and then restore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BWXmlEx
{
    public class BWXmlReader : BWXmlInput
    {
   
        #region Constructors
        // Constructors
        public BWXmlReader()
        {
            // Starts with an empty document so ParseXML can load into it; SetXML may later replace
            // it.
            Xml = new XmlDocument();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// After this, SetElement fails for every tag until Map is called again.
        /// </summary>
        public virtual void ClearMap()
        {
            ClassMap.Clear();
        }

        /// <summary>
        /// Returns null for an unmapped tag; SetElement turns that null into an XmlException.
        /// </summary>
        public virtual Type GetClass(string strXMLTag)
        {
            Type retClass = null;

            if (ClassMap.TryGetValue(strXMLTag, out retClass))
            {
                return retClass;
            }

            return null;
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// A missing attribute gives false with WasNull true; present text must satisfy bool.Parse
        /// ('true' or 'false' in any letter case) or a FormatException is thrown.
        /// </summary>
        public virtual bool GetBoolean(string strAttrName)
        {
            string strValue = GetString(strAttrName);
            if (strValue == null)
                return false;
            return bool.Parse(strValue);
        }

        public virtual DateTime GetDate(string strAttrName)
        {
            string strValue = GetString(strAttrName);
            // A missing attribute returns DateTime.MinValue; callers tell it apart from a real
            // value through WasNull.
            if (strValue == null)
                return DateTime.MinValue;

            // Expects year-month-day split on the first two dashes: for text shaped 'yyyy-mm-dd'
            // the dashes sit at 4 and 7, giving year from 0 to 3, month from 5 to 6 and day from 8
            // on. A leading dash, a single dash or a trailing dash leaves the date unset.
            int nDash1 = strValue.IndexOf('-'),
                nDash2 = (nDash1 > 0 ? strValue.IndexOf('-', nDash1 + 1) : -1);

            DateTime date = DateTime.MinValue;
            if (nDash1 > 0 && nDash2 > nDash1 && nDash2 < strValue.Length - 1)
            {
                string strDay = strValue.Substring(nDash2 + 1),
                    strMonth = strValue.Substring(nDash1 + 1, nDash2 - nDash1 - 1),
                    strYear = strValue.Substring(0, nDash1);
                // Non-numeric parts throw FormatException, and an out-of-range month or day throws
                // ArgumentOutOfRangeException from the DateTime constructor.
                date = new DateTime(int.Parse(strYear), int.Parse(strMonth), int.Parse(strDay));
            }

            // Reached for malformed text and also for text that parses to DateTime.MinValue itself
            // (year 1, month 1, day 1), since that value marks 'not parsed'.
            if (DateTime.MinValue == date)
            {
                throw new XmlException("Illegal date '" + strValue + "'.");
            }

            return date;
        }

        public virtual double GetDouble(string strAttrName)
        {
            string strValue = GetString(strAttrName);
            if (strValue == null)
                return Convert.ToDouble(0);
            // The invariant culture always uses '.' as the decimal separator, whatever the
            // machine's locale.
            return double.Parse(strValue, CultureInfo.InvariantCulture);
        }

        public virtual int GetInt(string strAttrName)
        {
            string strValue = GetString(strAttrName);
            if (strValue == null)
                return 0;
            // Parsed with the current culture; text outside the int range throws
            // OverflowException.
            return int.Parse(strValue);
        }

        public virtual long GetLong(string strAttrName)
        {
            string strValue = GetString(strAttrName);
            if (strValue == null)
                return 0L;
            // Same null and parse rules as GetInt, over the long range.
            return long.Parse(strValue);
        }

        public virtual List<BWXmlObject> GetObjects()
        {
            List<XmlElement> xmlElements = null;
            // With no current element the call is at document level, so the root element is the
            // only candidate.
            if (Elem == null)
            {
                xmlElements = new List<XmlElement>();
                xmlElements.Add(Xml.DocumentElement);
            }
            else
            {
                XmlNodeList xmlNodeList = Elem.ChildNodes;
                if (null != xmlNodeList && xmlNodeList.Count != 0)
                {
                    xmlElements = new List<XmlElement>();
                    foreach (XmlNode childNode in xmlNodeList)
                    {
                        // Text, whitespace and comment nodes among the children are skipped.
                        if (childNode is XmlElement)
                        {
                            xmlElements.Add((XmlElement)childNode);
                        }
                    }
                }
            }
            // No child elements gives null rather than an empty list.
            if (null == xmlElements || 0 == xmlElements.Count)
            {
                return null;
            }

            // SetElement and the nested FromXml calls overwrite Elem and Obj; saving them here and
            // restoring them after the loop lets the parent's FromXml keep reading its own element
            // once its children are built.
            XmlElement elem = this.Elem;
            BWXmlObject obj = this.Obj;

            List<BWXmlObject> output = new List<BWXmlObject>(xmlElements.Count);

            foreach (XmlElement xmlElement in xmlElements)
            {
                SetElement(xmlElement);
                Obj.FromXml(this);

                // Objects for array-mapped tags are flattened: their collected children go into
                // the output one by one instead of the wrapper itself.
                if (Obj is BWXmlList)
                {
                    List<BWXmlObject> objs = ((BWXmlList)Obj).GetObjs();
                    if (null != objs)
                        foreach (BWXmlObject xmlObj in objs)
                        {
                            output.Add(xmlObj);
                        }
                }
                else
                {
                    output.Add(Obj);
                }
            }
            this.Elem = elem;
            this.Obj = obj;

            return output;
        }

        public virtual BWXmlObject GetFirstObject()
        {
            // Builds every child object, not only the first, and then returns the entry at index
            // 0.
            return GetObjects()[0];
        }

        public virtual string GetString(string strAttrName)
        {
            if (Elem == null)
            {
                // Attribute reads need a current element, which SetElement supplies during a
                // FromXml call driven by GetObjects.
                throw new XmlException("No current XML element.");
            }

            XmlAttribute xmlAttr = Elem.GetAttributeNode(strAttrName);

            // Kept so WasNull can report an absent attribute after a typed getter has already
            // returned its default; an attribute that is present but empty does not count as null.
            m_bWasNull = (null == xmlAttr) || (null == xmlAttr.Value);

            if (m_bWasNull)
                return null;

            return xmlAttr.Value;
        }

        public virtual string GetValue()
        {
            if (Elem == null)
            {
                throw new XmlException("No current XML element.");
            }

            // InnerText joins the text of all descendant nodes, not only the direct text children.
            return Elem.InnerText;
        }

        public virtual void Map(string strXMLTag, Type xmlObjectClass)
        {
            Type classObject = xmlObjectClass;

            // For an array type, the element type is what must implement BWXmlObject. The array
            // type itself is still stored, so that SetElement builds a BWXmlList for that tag.
            if (classObject.IsArray)
            {
                classObject = classObject.GetElementType();
            }

            if (!(Type.GetType("BWXmlEx.BWXmlObject").IsAssignableFrom(classObject)))
            {
                throw new XmlException(classObject.FullName + " does not implement 'BWXmlEx.BWXmlObject'.");
            }
                        
            // Dictionary.Add throws ArgumentException when the tag is already mapped.
            ClassMap.Add(strXMLTag, xmlObjectClass);
        }

        public virtual void SetElement(XmlElement elem)
        {
            Elem = elem;

            // The lookup uses the element's qualified name, so a prefixed tag must be mapped
            // together with its prefix.
            string xmlTag = elem.Name;

            Type classObject = GetClass(xmlTag);
            if (classObject == null)
            {
                throw new XmlException("No corresponding BWXmlObject for '" + xmlTag + "'.");
            }

            if (classObject.IsArray)
            {
                Obj = new BWXmlList(classObject.GetElementType());
            }
            else
            {
                try
                {
                    // Needs a public parameterless constructor; any failure is rethrown as an
                    // XmlException carrying the original exception's text.
                    Obj = (BWXmlObject)Activator.CreateInstance(classObject);
                }
                catch (Exception e)
                {
                    throw new XmlException(e.ToString());
                }
            }
        }

        public virtual XmlDocument ParseXML(Stream inDoc, bool bValidate)
        {
            // Load replaces the document's current content.
            Xml.Load(inDoc);

            // Validation runs only when the document already has schemas in its Schemas set.
            if (bValidate && Xml.Schemas.Count > 0)
            {
                Xml.Validate(ValidationError);
            }

            return Xml;
        }

        public virtual XmlDocument ParseXML(Stream inDoc, bool bValidate, Stream inSchema)
        {
            Xml.Load(inDoc);

            if (bValidate)
            {
                Xml.Validate(ValidationError);
            }

            return Xml;
        }

        public virtual XmlDocument ParseXML(string xmlString)
        {
            return ParseXML(xmlString, false);
        }

        public virtual XmlDocument ParseXML(string xmlString, bool bValidate)
        {
            Xml.LoadXml(xmlString);

            if (bValidate && Xml.Schemas.Count > 0)
            {
                Xml.Validate(ValidationError);
            }

            return Xml;
        }

        public virtual XmlDocument ParseXML(string xmlString, bool bValidate, Stream inSchema)
        {
            Xml.LoadXml(xmlString);

            if (bValidate)
            {
                Xml.Validate(ValidationError);
            }

            return Xml;
        }

        /// <summary>
        /// Passed to Validate so that schema problems are recorded here; only the latest message is
        /// kept.
        /// </summary>
        public virtual void ValidationError(object oSender, ValidationEventArgs args)
        {
            m_bValidationError = true;
            m_strValidationError = args.Message;
        }

        /// <summary>
        /// Replaces the document without touching Elem, ClassMap or the validation state.
        /// </summary>
        public virtual void SetXML(XmlDocument xml)
        {
            Xml = xml;
        }

        public virtual void SetXML(string xmlString)
        {
            SetXML(xmlString, false);
        }

        public virtual void SetXML(string xmlString, bool bValidate)
        {
            // ParseXML loads into the existing Xml object and returns it, so the assignment keeps
            // the same instance.
            Xml = ParseXML(xmlString, bValidate);
        }

        public virtual bool WasNull()
        {
            // Reflects only the most recent GetString, including the ones made inside the typed
            // getters.
            return m_bWasNull;
        }

        public virtual bool WasValidationError()
        {
            return m_bValidationError;
        }

        public virtual string GetLastValidationMessage()
        {
            return m_strValidationError;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// The current element; null means GetObjects works at document level.
        /// </summary>
        protected XmlElement Elem;

        /// <summary>
        /// Maps element tag to type; an array type means the tag's children are gathered into a
        /// BWXmlList.
        /// </summary>
        protected Dictionary<string, Type> ClassMap = new Dictionary<string, Type>();

        /// <summary>
        /// The instance SetElement built for Elem, whose FromXml is currently running.
        /// </summary>
        protected BWXmlObject Obj;

        private bool m_bWasNull;

        private bool m_bValidationError;
        private string m_strValidationError = "";

        protected XmlDocument Xml;

        #endregion

    }// class BWXmlReader
}// namespace BWXmlEx
