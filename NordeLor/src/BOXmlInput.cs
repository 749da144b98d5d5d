using System;
using System.Collections.Generic;

namespace NordeLor
{
	/// <summary>
	/// Interface BOXmlInput
	/// </summary>
	public interface BOXmlInput
	{
		/// <summary>
        /// true or false according to the value of the attribute named by the parameter
        /// </summary>
        /// <param name="strAttrName">Attribute name</param>
        /// <returns>boolean</returns>
		bool GetBoolean(String strAttrName);
		/// <summary>
		/// value of the named attribute as a DateTime
		/// </summary>
		/// <param name="strAttrName">Attribute name</param>
		/// <returns>DateTime</returns>
		DateTime GetDate(String strAttrName);
		/// <summary>
		/// value of the attribute as tag as a Double
		/// </summary>
		/// <param name="strAttrName">Attribute name</param>
		/// <returns>Double</returns>
		double GetDouble(String strAttrName);
		/// <summary>
		///  value of the attribute as tag as an Integer
		/// </summary>
		/// <param name="strAttrName">Attribute name</param>
		/// <returns>Integer</returns>
		int GetInt(String strAttrName);
		/// <summary>
		///  value of the attribute as tag as a Long
		/// </summary>
		/// <param name="strAttrName">Attribute name</param>
		/// <returns>Long</returns>
		long GetLong(String strAttrName);
		/// <summary>
		/// value of the attribute as a string
		/// </summary>
		/// <param name="strAttrName">Attribute name</param>
		/// <returns>string</returns>
		String GetString(String strAttrName);
		/// <summary>
		/// value of an attribute that is just text bedded into an XML tag
		/// </summary>
		/// <returns>string of element value</returns>
		String GetValue();
		/// <summary>
		/// list of objects constructed from the Mapping
		/// </summary>
		/// <returns>list of objects</returns>
		List<BOXmlObject> GetObjects();
		/// <summary>
		/// first object constructed from the Mapping
		/// </summary>
		/// <returns>first object</returns>
		BOXmlObject GetFirstObject();
		/// <summary>
		/// indicate whether the last tag returned a null value
		/// </summary>
		/// <returns>null value or not</returns>
		bool WasNull();
	}
}
