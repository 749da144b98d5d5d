/*
 * Represents a table as a "table" element with a search ID, optional meta and content
 * descriptions, and arrays of SEL and user variables. GetXMLTable maps the table, descriptor and
 * variable tags on a BOXmlReader, parses the stream and returns the first top-level object. On
 * failure it logs and returns null. GetXmlString runs ToXml into a BOXmlWriter and decodes the
 * written bytes as ISO-8859-1. FromXml sorts the reader's child objects by type, and ToXml writes
 * them back in a fixed order: meta, content, SEL variables, user variables.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NordeLor
{
	/// <summary>
	/// XMLTable
	/// </summary>
	public class XMLTable : BOXmlObject
	{
		/// <summary>
		/// Column-type codes taken from ColumnType: text 5, date 3, number 4, formula 7, currency
		/// 8.
		/// </summary>
		public const int COLTYPE_TEXT = (int)ColumnType.STRING;
		public const int COLTYPE_DATE = (int)ColumnType.DATE;
		public const int COLTYPE_NUMBER = (int)ColumnType.NUM;
		public const int COLTYPE_FORMULA = (int)ColumnType.FORMULA;
		public const int COLTYPE_CURRENCY = (int)ColumnType.CURRENCY;
		/// <summary>
		/// Zero for a new instance until set or read from the "searchid" attribute.
		/// </summary>
		protected long _lSearchID;
		protected MetaDescr _meta;
		protected ContentDescr _content;
		protected SelVariable[] _selVariables;
		protected UserVariable[] _userVariables;

		#region static
		/// <summary>
		/// GetXMLTable
		/// </summary>
		/// <param name="stream">stream</param>
		/// <returns>XMLTable</returns>
		public static XMLTable GetXMLTable(Stream stream)
		{
			// Null unless parsing and the cast both succeed.
			XMLTable xmlTable = null;
			try
			{
				BOXmlReader inp = new BOXmlReader();
				// All nested tags must be mapped before parsing; "value" maps to ValueDescr, whose
				// ToXml writes the same tag name back.
				inp.Map("table", typeof(NordeLor.XMLTable));
				inp.Map("meta", typeof(NordeLor.MetaDescr));
				inp.Map("query", typeof(NordeLor.QueryDescr));
				inp.Map("column", typeof(NordeLor.ColumnDescr));
				inp.Map("content", typeof(NordeLor.ContentDescr));
				inp.Map("row", typeof(NordeLor.RowDescr));
				inp.Map("value", typeof(NordeLor.ValueDescr));
				inp.Map("sel-variable", typeof(NordeLor.SelVariable));
				inp.Map("user-variable", typeof(NordeLor.UserVariable));

				// The stream is closed only after a successful parse; on an exception Close is
				// skipped.
				inp.SetXML(inp.ParseXML(stream, false));
				stream.Close();
				// The first top-level object must be an XMLTable; otherwise the cast throws, and
				// the method logs and returns null.
				xmlTable = (XMLTable)(inp.GetObjects()[0]);
			}
			catch (Exception e)
			{
				Office.LogError("XMLTable.GetXMLTable", e);
			}
			return (xmlTable);
		}
		#endregion

		/// <summary>
		/// Serialises this table through ToXml and returns the XML text, or null if any step
		/// throws.
		/// </summary>
		public string GetXmlString()
		{
			String strXMLTable = null;
			try
			{
				BOXmlWriter outp = new BOXmlWriter();
				// The writer's encoding and the decoding below are both ISO-8859-1; if either
				// changed alone, the bytes would be decoded wrongly.
				outp.SetEncoding(System.Text.Encoding.GetEncoding("iso-8859-1"));
				outp.SetDefaultNamespace("http://www.office-xml.example/2001/ehtml");
				// The element tree is built first, because ToXML can only serialise what ToXml has
				// already written into the writer.
				ToXml(outp);
				MemoryStream msXml = new MemoryStream();
				outp.ToXML(msXml);
				strXMLTable = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(msXml.ToArray());
				msXml.Close();
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed; callers only see a null result.
				Office.LogError("XMLTable.GetXMLString", e);
			}
			return (strXMLTable);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public XMLTable() : this((XMLTable)null)
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="xmlTable">XMLTable</param>
		public XMLTable(XMLTable xmlTable)
		{
			// A null source leaves search ID 0 and all references null; otherwise the descriptors
			// and arrays are shared by reference with the source, since the setters assign
			// directly.
			if (xmlTable != null)
			{
				SetSearchID(xmlTable.GetSearchID());
				SetMeta(xmlTable.GetMeta());
				SetContent(xmlTable.GetContent());
				SetSelVariables(xmlTable.GetSelVariables());
				SetUserVariables(xmlTable.GetUserVariables());
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="meta">meta description</param>
		/// <param name="content">content values</param>
		public XMLTable(MetaDescr meta, ContentDescr content) : this(meta, content, null, null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="meta">meta description</param>
		/// <param name="content">content values</param>
		/// <param name="selVariables">SEL variables</param>
		/// <param name="userVariables">user variables</param>
		public XMLTable(MetaDescr meta, ContentDescr content, SelVariable[] selVariables, UserVariable[] userVariables) : this()
		{
			// The parameterless chain runs first, so these assignments overwrite its null defaults
			// while the search ID stays 0.
			_meta = meta;
			_content = content;
			_selVariables = selVariables;
			_userVariables = userVariables;
		}

		/// <summary>
		/// Get Content
		/// </summary>
		/// <returns>content</returns>
		public ContentDescr GetContent()
		{
			return (_content);
		}

		/// <summary>
		/// Get Meta
		/// </summary>
		/// <returns>meta</returns>
		public MetaDescr GetMeta()
		{
			return (_meta);
		}

		/// <summary>
		/// Get SEl variables
		/// </summary>
		/// <returns>SEL variables</returns>
		public SelVariable[] GetSelVariables()
		{
			return (_selVariables);
		}

		/// <summary>
		/// Get user variables
		/// </summary>
		/// <returns>user variables</returns>
		public UserVariable[] GetUserVariables()
		{
			return (_userVariables);
		}

		/// <summary>
		/// GetSearchID
		/// </summary>
		public long GetSearchID()
		{
			return (_lSearchID);
		}

		/// <summary>
		/// Set Content
		/// </summary>
		/// <param name="content">content</param>
		public void SetContent(ContentDescr content)
		{
			_content = content;
		}

		/// <summary>
		/// Set meta
		/// </summary>
		/// <param name="meta">meta</param>
		public void SetMeta(MetaDescr meta)
		{
			_meta = meta;
		}

		/// <summary>
		/// SetSearchID
		/// </summary>
		/// <param name="lSearchID">search ID</param>
		public void SetSearchID(long lSearchID)
		{
			_lSearchID = lSearchID;
		}

		/// <summary>
		/// Set SEl variables
		/// </summary>
		/// <param name="selVariables">SEL variables</param>
		public void SetSelVariables(SelVariable[] selVariables)
		{
			_selVariables = selVariables;
		}

		/// <summary>
		/// Set user variables
		/// </summary>
		/// <param name="userVariables">user variables</param>
		public void SetUserVariables(UserVariable[] userVariables)
		{
			_userVariables = userVariables;
		}

		#region BOXmlObject
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="inp">XML input</param>
		public void FromXml(BOXmlInput inp)
		{
			_lSearchID = inp.GetLong("searchid");

			// If the reader returns null, meta and content keep their earlier values, but both
			// variable arrays are still reset to null below.
			List<BOXmlObject> vecObj = inp.GetObjects();
			List<SelVariable> vec_sel = new List<SelVariable>();
			List<UserVariable> vec_user = new List<UserVariable>();

			if (vecObj != null)
			{
				for (int i = 0; i < vecObj.Count; i++)
				{
					BOXmlObject o = vecObj[i];
					// If meta or content appears more than once, the last one wins; variables keep
					// document order; objects of any other type are ignored.
					if (o is MetaDescr)
						_meta = (MetaDescr)o;
					else if (o is ContentDescr)
						_content = (ContentDescr)o;
					else if (o is SelVariable)
						vec_sel.Add((SelVariable)o);
					else if (o is UserVariable)
						vec_user.Add((UserVariable)o);
				}
			}

			// No SEL variables gives null rather than an empty array; e.g. two sel-variable
			// children give a two-element array in reading order.
			_selVariables = null;
			int nSelSize = vec_sel.Count;
			if (nSelSize > 0)
			{
				_selVariables = new SelVariable[nSelSize];
				for (int i = 0; i < nSelSize; i++)
				{
					_selVariables[i] = vec_sel[i];
				}
			}

			// User variables follow the same rule: null when none, otherwise an array in reading
			// order.
			_userVariables = null;
			int nUserSize = vec_user.Count;
			if (nUserSize > 0)
			{
				_userVariables = new UserVariable[nUserSize];
				for (int i = 0; i < nUserSize; i++)
				{
					_userVariables[i] = vec_user[i];
				}
			}
		}

		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML ouput</param>
		public void ToXml(BOXmlOutput outp)
		{
			outp.BeginElement("table");
			// The search ID is always written, even when it is 0.
			outp.SetAttr("searchid", _lSearchID);
			// A null meta or content is simply left out of the output.
			if (_meta != null)
			{
				_meta.ToXml(outp);
			}
			if (_content != null)
			{
				_content.ToXml(outp);
			}
			// Variable arrays are written element by element; the elements are expected to be
			// non-null.
			if (_selVariables != null)
			{
				foreach (SelVariable selVariable in _selVariables)
				{
					selVariable.ToXml(outp);
				}
			}
			if (_userVariables != null)
			{
				foreach (UserVariable userVariable in _userVariables)
				{
					userVariable.ToXml(outp);
				}
			}
			// Closes table after all children, so they nest inside it the way FromXml expects.
			outp.EndElement();
		}
		#endregion
	}
}
