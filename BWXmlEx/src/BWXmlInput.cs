/*
 * Read side of the binding: typed attribute getters, element text and child objects; WasNull tells
 * whether the last attribute read was absent.
 */
using System;
using System.Collections.Generic;

namespace BWXmlEx
{
    public interface BWXmlInput
    {
        bool GetBoolean(string strAttrName);

        DateTime GetDate(string strAttrName);

        double GetDouble(string strAttrName);
        int GetInt(string strAttrName);
        long GetLong(string strAttrName);

        string GetString(string strAttrName);
        string GetValue();

        List<BWXmlObject> GetObjects();

        BWXmlObject GetFirstObject();

        bool WasNull();
    }
}
