using System;
using System.IO;

namespace NordeLor
{
	/// <summary>
	/// UserVariable
	/// </summary>
	public class UserVariable : BOXmlObject
	{
		#region protected
		protected String _strName;
		protected String _strValue;
		#endregion
		#region static
		/// <summary>
		/// Get XML user variable info
		/// </summary>
		/// <param name="stream">XML Stream</param>
		/// <returns>user variable</returns>
		public static UserVariable GetUserVariable(Stream stream)
		{
			// Stays null on failure.
			UserVariable userVariable = null;
			try
			{
				BOXmlReader inp = new BOXmlReader();
				inp.Map("user-variable", typeof(NordeLor.UserVariable));

				// The stream is closed only when parsing succeeds.
				inp.SetXML(inp.ParseXML(stream, false));
				stream.Close();
				userVariable = (UserVariable)(inp.GetObjects()[0]);
			}
			catch (Exception)
			{
			}
			return userVariable;
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public UserVariable() : this(null)
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="userVariable">UserVariable</param>
		public UserVariable(UserVariable userVariable)
		{
			// A null source leaves name and value null.
			if (userVariable != null)
			{
				SetName(userVariable.GetName());
				SetValue(userVariable.GetValue());
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strName">name</param>
		/// <param name="strValue">value</param>
		public UserVariable(String strName, String strValue)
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
			outp.BeginElement("user-variable");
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
