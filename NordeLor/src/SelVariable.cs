using System;

namespace NordeLor
{
	/// <summary>
	/// SelVariable
	/// </summary>
	public class SelVariable : BOXmlObject
	{
		#region protected
		protected String _strName;
		protected String _strValue;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public SelVariable() : this(null)
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="selVariable">SelVariable</param>
		public SelVariable(SelVariable selVariable)
		{
			// A null source leaves name and value null.
			if (selVariable != null)
			{
				SetName(selVariable.GetName());
				SetValue(selVariable.GetValue());
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strName">name</param>
		/// <param name="strValue">value</param>
		public SelVariable(String strName, String strValue)
		{
			_strName = strName;
			_strValue = strValue;
		}

		#region BOXmlObject
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="inp">XML input</param>
		public void FromXml(BOXmlInput inp)
		{
			// Uses the same attribute names as ToXml, so a round trip keeps name and value.
			_strName = inp.GetString("name");
			_strValue = inp.GetString("value");
		}

		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML output</param>
		public void ToXml(BOXmlOutput outp)
		{
			outp.BeginElement("sel-variable");
			outp.SetAttr("name", _strName);
			outp.SetAttr("value", _strValue);
			outp.EndElement();
		}
		#endregion

		/// <summary>
		/// Get name
		/// </summary>
		/// <returns>name</returns>
		public String GetName()
		{
			return (_strName);
		}

		/// <summary>
		/// Set name
		/// </summary>
		/// <param name="strName">name</param>
		public void SetName(String strName)
		{
			_strName = strName;
		}

		/// <summary>
		/// Get value
		/// </summary>
		/// <returns>value</returns>
		public String GetValue()
		{
			return (_strValue);
		}

		/// <summary>
		/// Set value
		/// </summary>
		/// <param name="strValue">value</param>
		public void SetValue(String strValue)
		{
			_strValue = strValue;
		}
	}
}
