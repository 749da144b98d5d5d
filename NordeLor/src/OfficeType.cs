namespace NordeLor
{
	/// <summary>
	/// OfficeType
	/// </summary>
	public enum OfficeType
	{
		/// <summary>
		/// OpenOffice
		/// </summary>
		OPENOFFICE = 0,
		/// <summary>
		/// LibreOffice
		/// </summary>
		LIBREOFFICE = 1,
		/// <summary>
		/// Microsoft Office
		/// </summary>
		MSOFFICE = 2,
		/// <summary>
		/// Scout (stand alone integrated office)
		/// </summary>						
		SCOUT = 3,
		/// <summary>
		/// Kept well apart from the product values 0 to 3.
		/// </summary>
		UNKNOWN = 100,
		ERROR = 200
	};
}
