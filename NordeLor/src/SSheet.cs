/*
 * Holds one sheet's settings and maps them to and from an "ssheet" XML element. The settings are a
 * name, an int title mode, two int colours, an int line gap and an optional array of SelResult
 * children. FromXml reads the attributes, then keeps only the SelResult objects among the reader's
 * child objects. ToXml writes the same attributes and nests each SelResult inside the element.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace NordeLor
{
	/// <summary>
	/// SSheet
	/// </summary>
	public class SSheet : BOXmlObject
	{
		/// <summary>
		/// Equals TitleType.TT_SHEET, i.e. 1; TitleMode itself is a plain int and accepts any
		/// value.
		/// </summary>
		public const int TITLEMODE_FIXED = (int)TitleType.TT_SHEET;
		#region protected
		protected String _strName;
		protected int _nTitleMode;
		/// <summary>
		/// Both colours start at 0xffffff and keep it until set or read from XML.
		/// </summary>
		protected int _nColor1 = 0xffffff;
		protected int _nColor2 = 0xffffff;
		/// <summary>
		/// Starts at -1 until set or read from XML.
		/// </summary>
		protected int _nLinesGap = -1;
		protected SelResult[] _selResults;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public SSheet()
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="ssheet">SSheet</param>
		public SSheet(SSheet ssheet)
		{
			// A null source leaves the field defaults: name and results null, colours 0xffffff,
			// gap -1.
			if (ssheet != null)
			{
				Name = ssheet.Name;
				TitleMode = ssheet.TitleMode;
				Color1 = ssheet.Color1;
				Color2 = ssheet.Color2;
				LinesGap = ssheet.LinesGap;
				// The array reference is shared with the source, so element changes made through
				// one sheet are seen by the other.
				SelResults = ssheet.SelResults;
			}
		}

		/// <summary>
		/// Name
		/// </summary>
		public String Name
		{
			set => _strName = value;
			get => _strName;
		}

		/// <summary>
		/// TitleMode
		/// </summary>
		public int TitleMode
		{
			set => _nTitleMode = value;
			get => _nTitleMode;
		}

		/// <summary>
		/// Color1
		/// </summary>
		public int Color1
		{
			set => _nColor1 = value;
			get => _nColor1;
		}

		/// <summary>
		/// Color2
		/// </summary>
		public int Color2
		{
			set => _nColor2 = value;
			get => _nColor2;
		}

		/// <summary>
		/// LinesGap
		/// </summary>
		public int LinesGap
		{
			set => _nLinesGap = value;
			get => _nLinesGap;
		}

		/// <summary>
		/// SelResults
		/// </summary>				
		public SelResult[] SelResults
		{
			set => _selResults = value;
			get => _selResults;
		}

		#region BOXmlObject
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="inp">XML input</param>		
		public void FromXml(BOXmlInput inp)
		{
			// Attributes are read by name and replace the defaults; what a missing attribute
			// yields is up to the BOXmlInput implementation.
			_strName = inp.GetString("name");
			_nTitleMode = inp.GetInt("title-mode");
			_nColor1 = inp.GetInt("color-one");
			_nColor2 = inp.GetInt("color-two");
			_nLinesGap = inp.GetInt("lines-gap");

			// If the reader returns null, _selResults keeps its earlier value; otherwise it is
			// rebuilt below.
			List<BOXmlObject> vecObj = inp.GetObjects();
			if (vecObj != null)
			{
				List<SelResult> vec_selResult = new List<SelResult>();
				for (int i = 0; i < vecObj.Count; i++)
				{
					BOXmlObject o = vecObj[i];
					// Child objects of any other type are ignored.
					if (o is SelResult)
						vec_selResult.Add((SelResult)o);
				}

				int nSize;

				// Reset first, so children without any SelResult leave null rather than an empty
				// array; e.g. 3 children of which 2 are SelResult give a 2-element array in
				// reading order.
				_selResults = null;
				nSize = vec_selResult.Count;
				if (nSize > 0)
				{
					_selResults = new SelResult[nSize];
					for (int i = 0; i < nSize; i++)
					{
						_selResults[i] = vec_selResult[i];
					}
				}
			}
		}

		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML output</param>
		public void ToXml(BOXmlOutput outp)
		{
			outp.BeginElement("ssheet");
			outp.SetAttr("name", _strName);
			outp.SetAttr("title-mode", _nTitleMode);
			outp.SetAttr("color-one", _nColor1);
			outp.SetAttr("color-two", _nColor2);
			outp.SetAttr("lines-gap", _nLinesGap);
			// A null array writes no children; the elements themselves are expected to be
			// non-null.
			if (_selResults != null)
			{
				foreach (SelResult selResult in _selResults)
				{
					selResult.ToXml(outp);
				}
			}
			// Closed after the children so the selresult elements nest inside ssheet, which is
			// where FromXml collects them.
			outp.EndElement();
		}
		#endregion
	}
}
