namespace NordeLor
{
	/// <summary>
	/// SelResult
	/// </summary>
	public class SelResult : BOXmlObject
	{
		protected long _lSRID;
		protected int _nMaxNo;
		protected int _nSRSize;

		/// <summary>
		/// Constructor
		/// </summary>
		public SelResult() : this(null)
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="selResult">SelResult</param>
		public SelResult(SelResult selResult)
		{
			// A null source leaves all three values at zero.
			if (selResult != null)
			{
				SRID = selResult.SRID;
				MaxNo = selResult.MaxNo;
                SRSize = selResult.SRSize;
            }
		}

		/// <summary>
		/// SRID
		/// </summary>
		public long SRID
		{
			set => _lSRID = value;
			get => _lSRID;
		}

		/// <summary>
		/// MaxNo
		/// </summary>
		public int MaxNo
        {
			set => _nMaxNo = value;
			get => _nMaxNo;
		}

		/// <summary>
		/// SRSize
		/// </summary>
		public int SRSize
        {
			set => _nSRSize = value;
			get => _nSRSize;
		}

		#region BOXmlObject
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="inp">XML input</param>
		public void FromXml(BOXmlInput inp)
		{
			// Attribute names must match those written in ToXml so that a round trip keeps the
			// values.
			_lSRID = inp.GetLong("srid");
			_nMaxNo = inp.GetInt("maxno");
			_nSRSize = inp.GetInt("srsize");
		}

		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML output</param>
		public void ToXml(BOXmlOutput outp)
		{
			outp.BeginElement("selresult");
			outp.SetAttr("srid", _lSRID);
			outp.SetAttr("maxno", _nMaxNo);
			outp.SetAttr("srsize", _nSRSize);
			outp.EndElement();
		}
		#endregion
	}
}
