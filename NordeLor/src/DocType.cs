namespace NordeLor
{
	/// <summary>
	/// DocType
	/// </summary>
	public enum DocType
	{
		/// <summary>
		/// Office document - Text
		/// </summary>
		TEXT = 0,
		/// <summary>
		/// Office document - Calc
		/// </summary>
		CALC = 1,
		/// <summary>
		/// Office document - Presentation
		/// </summary>
		PRESENTATION = 2,
		/// <summary>
		/// Office document - PDF
		/// </summary>
		PDF = 3,
		/// <summary>
		/// Office document - MsOffice - Text
		/// </summary>
		TEXT_MS = 4,
		/// <summary>
		/// Office document - MsOffice - Calc
		/// </summary>
		CALC_MS = 5,
		/// <summary>
		/// Office document - MsOffice - Presentation
		/// </summary>
		PRESENTATION_MS = 6,
		/// <summary>
		/// /Pure text
		/// </summary>
		TEXT_PURE = 7,
		/// <summary>
		/// Same values as OfficeType.UNKNOWN and ERROR. AppType reuses these numbers by casting
		/// from DocType.
		/// </summary>
		UNKNOWN = 100,
		ERROR = 200
	};
}
