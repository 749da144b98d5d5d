/*
 * Declares the write side of the binding: opening and closing elements, typed attributes and text
 * values, document options such as default namespace, encoding, indenting, standalone flag and XML
 * declaration, and a list of child objects.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BWXmlEx
{
    public interface BWXmlOutput
    {
        void BeginElement(string strXMLTag);

        void EndElement();

        void SetAttr(string strAttrName, DateTime dateValue);
        void SetAttr(string strAttrName, string strValue);
        void SetAttr(string strAttrName, bool boValue);
        void SetAttr(string strAttrName, double dValue);
        void SetAttr(string strAttrName, int nValue);
        void SetAttr(string strAttrName, long lValue);

        void SetDefaultNamespace(string strDefaultNamespace);
        void SetEncoding(Encoding encoding);
        void SetIndent(bool boIndent);
        void SetStandalone(bool boStandalone);
        void SetWriteXMLDecl(bool boWriteXMLDecl);

        /// <summary>
        /// Counterpart of GetObjects on the input side; BWXmlList.ToXml passes its collected
        /// children here.
        /// </summary>
        void SetObjects(List<BWXmlObject> vecXMLObjects);

        void SetValue(DateTime dValue);
        void SetValue(string strValue);
        void SetValue(bool boValue);
        void SetValue(int nValue);
    }
}
