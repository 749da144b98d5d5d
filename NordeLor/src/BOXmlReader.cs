/*
 * Reads an XmlDocument into BOXmlObject instances by mapping each element tag to a type. Callers
 * register tags with Map, load a document through ParseXML or SetXML, and then call GetObjects.
 * GetObjects makes each element current through SetElement, creates the mapped object and lets its
 * FromXml pull attributes with the typed getters or recurse into GetObjects for its children. The
 * current element and object are shared state, and GetObjects saves and restores them around each
 * level so that a parent's FromXml can keep reading its own attributes afterwards. Validation
 * problems are recorded rather than thrown and can be queried afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.Xml.Schema;

namespace NordeLor
{
    //==============================================================
    public class BOXmlReader : BOXmlInput
    {
        //--------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------
        public BOXmlReader()
        {
            this.Xml = new XmlDocument();
        } // c'tor


        // clear map...
        public virtual void ClearMap()
        {
            this.ClassMap.Clear();
        }


        // get class from xml tag...
        public virtual Type GetClass(string strXMLTag)
        {
            Type clazz = null;
            // An unmapped tag gives null, which SetElement turns into an XmlException.
            if (this.ClassMap.TryGetValue(strXMLTag, out clazz))
            {
                return clazz;
            }
            return null;
        }


        // get boolean... (doesn't rethrow parser exception)
        public virtual bool GetBoolean(string strAttrName)
        {
            string s = this.GetString(strAttrName);
            // A missing attribute gives false. bool.Parse accepts "true" or "false" in any letter
            // case and throws FormatException for anything else.
            return s != null && bool.Parse(s);
        }


        // get date... (doesn't rethrow parser exception)
        public virtual DateTime GetDate(string strAttrName)
        {
            string sDate = this.GetString(strAttrName);
            if (sDate == null)
            {
                // A missing attribute gives MinValue instead of throwing, which matches how
                // BOXmlWriter omits a MinValue date.
                return DateTime.MinValue;
            }

            // The text is split at the first two dashes into year, month and day. For "1-2-3",
            // nPos1 is 1 and nPos2 is 3, giving year 1, month 2 and day 3.
            int nPos1 = sDate.IndexOf('-');
            int nPos2 = (nPos1 > 0 ? sDate.IndexOf('-', nPos1 + 1) : -1);
            DateTime date = DateTime.MinValue;
            // Both dashes must be present and the year and day must be non-empty, otherwise date
            // stays at MinValue. Non-numeric parts throw FormatException, and out-of-range values
            // throw ArgumentOutOfRangeException from the DateTime constructor.
            if (nPos1 > 0 && nPos2 > nPos1 && nPos2 < sDate.Length-1)
            {
                string sDay = sDate.Substring(nPos2 + 1);
                string sMonth = sDate.Substring(nPos1 + 1, nPos2 - nPos1 - 1);
                string sYear = sDate.Substring(0, nPos1);               
                date = new DateTime(int.Parse(sYear), int.Parse(sMonth), int.Parse(sDay));
            }
            // MinValue here means the text did not fit the pattern. A value that parses to
            // MinValue itself, such as "1-1-1", is rejected as well.
            if (DateTime.MinValue == date)
            {
                throw new XmlException("Illegal date '" + sDate + "'.");
            }
            return date;
        }


        // get double... (doesn't rethrow parser exception)
        public virtual double GetDouble(string strAttrName)
        {
            string sDouble = this.GetString(strAttrName);
            if (sDouble == null)
            {
                return 0;
            }
            // double.Parse uses the current culture, as does the string concatenation BOXmlWriter
            // uses to write doubles, so both sides must share that culture.
            return double.Parse(sDouble);
        }


        // get int... (doesn't rethrow parser exception)
        public virtual int GetInt(string strAttrName)
        {
            string sInt = this.GetString(strAttrName);
            if (sInt == null)
            {
                // A missing attribute reads as 0, so 0 and absence can only be told apart through
                // WasNull.
                return 0;
            }
            return int.Parse(sInt);
        }


        // get long... (doesn't rethrow parser exception)
        public virtual long GetLong(string strAttrName)
        {
            string sLong = this.GetString(strAttrName);
            if (sLong == null)
            {
                // Follows the same rule as GetInt: absent means 0, and long.Parse throws on text
                // that is not an integer or that exceeds the long range.
                return 0;
            }
            return long.Parse(sLong);
        }


        // get xml objects...
        public virtual List<BOXmlObject> GetObjects()
        {
            List<XmlElement> elemsList = null;
            // With no current element this is the top-level call, and the document root is the
            // only candidate.
            if (this.Elem == null)
            {
                elemsList = new List<XmlElement>();
                elemsList.Add(this.Xml.DocumentElement);
            }
            else
            {
                XmlNodeList nodeList = this.Elem.ChildNodes;
                if (nodeList != null && nodeList.Count > 0)
                {
                    elemsList = new List<XmlElement>();
                    // Only element children count, and text, comments and other node types are
                    // skipped.
                    foreach (XmlNode node in nodeList)
                    {
                        if (node is XmlElement)
                        {
                            elemsList.Add((XmlElement)node);
                        }
                    }
                }
            }
            // An element with no element children yields null rather than an empty list, and
            // callers such as ContentDescr.FromXml check for this.
            if (elemsList == null || elemsList.Count == 0)
            {
                return null;
            }

			// save state...
            XmlElement CurElem = this.Elem;
			BOXmlObject CurObj = this.Obj;

			// set context and parse objects...
			List<BOXmlObject> objsList = new List<BOXmlObject>(elemsList.Count);
            foreach(XmlElement xmlElement in elemsList)
            {
				// SetElement makes this element current and creates the mapped object. The FromXml
				// call below therefore reads this element's attributes and, through its own
				// GetObjects call, its children.
				this.SetElement(xmlElement);
				this.Obj.FromXml(this);
				// A list object stands for an array-mapped tag. Its items are added one by one, so
				// the caller sees one flat list.
				if (this.Obj is BOXmlList)
                {
                    List<BOXmlObject> objs = ((BOXmlList)this.Obj).GetObjs();
                    if (objs != null)
                    {
                        foreach (BOXmlObject o in objs)
                        {
                            objsList.Add(o);
                        }
                    }
                }
				else
				{
					objsList.Add(this.Obj);
				}
			}
			
			// restore state...
			this.Elem = CurElem;
			this.Obj  = CurObj;
			
			return objsList;
		}

		// get first xml object (used for web service client)...
		public virtual BOXmlObject GetFirstObject()
		{
			List<BOXmlObject> lst = this.GetObjects();
			// When GetObjects returns null, indexing lst throws NullReferenceException.
			return lst[0];
		}


        // get string... (doesn't rethrow parser exception)
        public virtual string GetString(string strAttrName)
        {
            // Every typed getter goes through here, so all of them need a current element, which
            // SetElement or GetObjects provides.
            if (this.Elem == null)
            {
                throw new XmlException("No current XML element.");
            }
            XmlAttribute attr = this.Elem.GetAttributeNode(strAttrName);
            // This is recorded on every call, so WasNull reports only on the most recent attribute
            // read.
            this.m_bWasNull = (attr == null || attr.Value == null);
            if (!this.m_bWasNull)
            {
                return attr.Value;
            }
            else
            {
                return null;
            }
        }


        // get elem value... (doesn't rethrow parser exception)
        private string GetElemVal(XmlElement elem)
        {
            if (this.Elem == null)
            {
                throw new XmlException("No current XML element.");
            }
            string val = "";
            if (this.Elem.HasChildNodes)
            {
                // Only direct text children are joined and then trimmed, so text inside nested
                // elements is left out.
                XmlNodeList children = this.Elem.SelectNodes("text()");
                StringBuilder sb = new StringBuilder(val);
                foreach (XmlNode child in children)
                {
                    sb.Append(child.InnerText);
                }
                val = sb.ToString().Trim();
            }
            return val;
        }


        // get tag value... (doesn't rethrow parser exception)
        public virtual string GetValue()
        {
            return GetElemVal(this.Elem);
        }


        // map class...
        public virtual void Map(string strXMLTag, Type xmlObjectClass)
        {
            // get class...
            Type clazz = xmlObjectClass;
            // For an array type the element type is checked, but the array type itself is stored
            // so that SetElement knows to build a BOXmlList.
            if (clazz.IsArray)
            {
                clazz = clazz.GetElementType();
            }
            // make sure class inherits from 'NordeLor.BOXmlObject'...
            if (!(Type.GetType("NordeLor.BOXmlObject").IsAssignableFrom(clazz)))
            {
                throw new System.Xml.XmlException(clazz.FullName + " does not implement 'NordeLor.BOXmlObject'.");
            }
            // Dictionary.Add throws ArgumentException when the tag is already mapped, so ClearMap
            // must come first before a tag can be remapped.
            this.ClassMap.Add(strXMLTag, xmlObjectClass);
        }


        // set xml element...
        public virtual void SetElement(XmlElement elem)
        {
            this.Elem = elem;
            string strXmlTag = elem.Name;
            Type cls = this.GetClass(strXmlTag);
            if (cls == null)
            {
                throw new XmlException("No corresponding XmlObject for '" + strXmlTag + "'.");
            }

            // instantiate object...
            if (cls.IsArray)
            {
                // The list remembers the array's element type, and its FromXml then reads the
                // children of this element.
                this.Obj = new BOXmlList(cls.GetElementType());
            }
            else
            {
                try
                {
                    // The type needs a public parameterless constructor. Any failure, including a
                    // missing constructor, is rethrown as XmlException carrying the original
                    // exception text.
                    this.Obj = (BOXmlObject)Activator.CreateInstance(cls);
                }
                catch (Exception e)
                {
                    throw new System.Xml.XmlException(e.ToString());
                }
            }
        }


        // parse XML from input stream (no Xml Schema)
        public virtual XmlDocument ParseXML(Stream inDoc, bool bValidate)
        {
            // Load replaces the current document content. Errors in the XML itself throw from here
            // and are not recorded as validation errors.
            this.Xml.Load(inDoc);
            // Validate needs a schema; without one on the document there is nothing to check.
            if (bValidate && this.Xml.Schemas.Count > 0)
            {
                // Given a handler, Validate reports schema problems through ValidationError
                // instead of throwing.
                this.Xml.Validate(ValidationError);
            }
            return this.Xml;
        }


        // parse XML from input stream (Xml Schema)
        public virtual XmlDocument ParseXML(Stream inDoc, bool bValidate, Stream inSchema)
        {
            this.Xml.Load(inDoc);
            if (bValidate)
            {
                // The schema stream is read only when validating, and problems in the schema
                // itself also go to ValidationError.
                this.Xml.Schemas.Add(XmlSchema.Read(inSchema, ValidationError));
                this.Xml.Validate(ValidationError);
            }
            return this.Xml;
        }

        // parse XML from xml string (no Xml Schema)
        public virtual XmlDocument ParseXML(string xmlString)
        {
            return this.ParseXML(xmlString, false);
        }


        // parse XML from xml string (no Xml Schema)
        public virtual XmlDocument ParseXML(string xmlString, bool bValidate)
        {
            this.Xml.LoadXml(xmlString);
            if (bValidate && this.Xml.Schemas.Count > 0)
            {
                this.Xml.Validate(ValidationError);
            }
            return this.Xml;
        }


        // parse XML from xml string (with Xml Schema)
        public virtual XmlDocument ParseXML(string xmlString, bool bValidate, Stream inSchema)
        {
            this.Xml.LoadXml(xmlString);
            if (bValidate)
            {
                this.Xml.Schemas.Add(XmlSchema.Read(inSchema, ValidationError));
                this.Xml.Validate(ValidationError);
            }
            return this.Xml;
        }


        // parse document against schema validation...
        public virtual void ValidationError(System.Object oSender, ValidationEventArgs args)
        {
            // No method shown here clears the flag once it is set, while the message holds only
            // the latest problem.
            this.m_bValidationError = true;
            this.m_strValidationError = args.Message;
        }


        // set xml document...
        public virtual void SetXML(XmlDocument xml)
        {
            this.Xml = xml;
        }


        // set xml document from string...
        public virtual void SetXML(string xmlString)
        {
            this.SetXML(xmlString, false);
        }


        // set xml document...
        public virtual void SetXML(string xmlString, bool bValidate)
        {
            // ParseXML loads into and returns the same document object, so this assignment keeps
            // that instance.
            this.Xml = this.ParseXML(xmlString, bValidate);
        }

        // was null?...
        public virtual bool WasNull()
        {
            return this.m_bWasNull;
        }


        // was validation error?...
        public virtual bool WasValidationError()
        {
            return this.m_bValidationError;
        }


        // get last validation message...
        public virtual string GetLastValidationMessage()
        {
            return this.m_strValidationError;
        }

        // Properties...
        protected XmlElement Elem;
        protected BOXmlObject Obj;
        private bool m_bWasNull;
        private bool m_bValidationError;
        /// <summary>
        /// Starts empty, so GetLastValidationMessage returns an empty string, not null, before any
        /// problem is recorded.
        /// </summary>
        private string m_strValidationError = String.Empty;
        protected Dictionary<String, Type> ClassMap = new Dictionary<String, Type>();
        protected XmlDocument Xml;
    } // class BOXmlReader
} // namespace NordeLor
