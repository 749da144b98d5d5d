using System;

namespace NordeLor
{
	/// <summary>
	/// ValueDescr
	/// </summary>
	public class ValueDescr : BOXmlObject
	{
		protected String _strVal;

		/// <summary>
		/// Constructor
		/// </summary>
		public ValueDescr() : this((ValueDescr)null)
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="valueDescr">ValueDescr</param>
		public ValueDescr(ValueDescr valueDescr)
		{
			// A null source leaves the value null.
			if (valueDescr != null)
			{
				SetVal(valueDescr.GetVal());
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strVal">string value</param>
		public ValueDescr(String strVal)
		{
			_strVal = strVal;
		}

		/// <summary>
		/// Get value
		/// </summary>
		/// <returns>value</returns>
		public String GetVal()
		{
			return (_strVal);
		}

		/// <summary>
		/// Set value
		/// </summary>
		/// <param name="strVal">string value</param>
		public void SetVal(String strVal)
		{
			_strVal = strVal;
		}

		#region BOXmlObject
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="inp">XML input</param>
		public void FromXml(BOXmlInput inp)
		{
			// Reads the "val" attribute, the same one ToXml writes, not element text.
			_strVal = inp.GetString("val");
		}

		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML output</param>
		public void ToXml(BOXmlOutput outp)
		{
			outp.BeginElement("value");
			outp.SetAttr("val", _strVal);
			outp.EndElement();
		}
		#endregion
	}
}
