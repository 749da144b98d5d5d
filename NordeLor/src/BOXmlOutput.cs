using System;
using System.Collections.Generic;
using System.Text;

namespace NordeLor
{
	/// <summary>
	/// Interface BOXmlOutput	
	/// </summary>
	public interface BOXmlOutput
	{
		/// <summary>
		/// Begin of XML element
		/// </summary>
		/// <param name="strXMLTag">XML tag</param>
		void BeginElement(String strXMLTag);
		/// <summary>
		/// Set end of XML element
		/// </summary>
		void EndElement();
		/// <summary>
		/// Set attibute with DateTime value
		/// </summary>
		/// <param name="strAttrName">attribute name</param>
		/// <param name="dateValue">DateTime value</param>
		void SetAttr(String strAttrName, DateTime dateValue);
		/// <summary>
		/// Set attibute with string value
		/// </summary>
		/// <param name="strAttrName">attribute name</param>
		/// <param name="strValue">string value</param>
		void SetAttr(String strAttrName, String strValue);
		/// <summary>
		/// Set attibute with boolean value
		/// </summary>
		/// <param name="strAttrName">attribute name</param>
		/// <param name="boValue">boolean value</param>
		void SetAttr(String strAttrName, bool boValue);
		/// <summary>
		/// Set attibute with double value
		/// </summary>
		/// <param name="strAttrName">attribute name</param>
		/// <param name="dValue">double value</param>
		void SetAttr(String strAttrName, double dValue);
		/// <summary>
		/// Set attibute with integer value
		/// </summary>
		/// <param name="strAttrName">attribute name</param>
		/// <param name="nValue">integer value</param>
		void SetAttr(String strAttrName, int nValue);
		/// <summary>
		/// Set attibute with long value
		/// </summary>
		/// <param name="strAttrName">attribute name</param>
		/// <param name="lValue">long value</param>
		void SetAttr(String strAttrName, long lValue);
		/// <summary>
		/// Set default namespace
		/// </summary>
		/// <param name="strDefaultNamespace">default namespace</param>
		void SetDefaultNamespace(String strDefaultNamespace);
		/// <summary>
		/// Set encoding
		/// </summary>
		/// <param name="encoding">encoding</param>
		void SetEncoding(System.Text.Encoding encoding);
		/// <summary>
		/// Set indent
		/// </summary>
		/// <param name="boIndent">indent</param>
		void SetIndent(bool boIndent);
		/// <summary>
		/// Set Standalone
		/// </summary>
		/// <param name="boStandalone">standalone</param>
		void SetStandalone(bool boStandalone);
		/// <summary>
		/// Set write XML declaration
		/// </summary>
		/// <param name="boWriteXMLDecl">write XML declaration</param>
		void SetWriteXMLDecl(bool boWriteXMLDecl);
		/// <summary>
		/// SetObjects
		/// </summary>
		/// <param name="vecXMLObjects">vector of XMLObject</param>
		void SetObjects(List<BOXmlObject> vecXMLObjects);
		/// <summary>
		/// inserts DateTime data type between the XML tags
		/// </summary>
		/// <param name="dValue">DateTime value</param>
		void SetValue(DateTime dValue);
		/// <summary>
		/// Set string data type between the XML tags
		/// </summary>
		/// <param name="strValue">string value</param>
		void SetValue(String strValue);
		/// <summary>
		/// Set bool data type between the XML tags
		/// </summary>
		/// <param name="boValue">bool value</param>
		void SetValue(bool boValue);
		/// <summary>
		/// Set int data type between the XML tags
		/// </summary>
		/// <param name="nValue">int value</param>
		void SetValue(int nValue);
	}
}
