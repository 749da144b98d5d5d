namespace NordeLor
{
	/// <summary>
	/// AppType - Target Office Application
	/// </summary>
	public enum AppType
	{
		/// <summary>
		/// Target Office Application - Text
		/// </summary>
		TEXT = (int)DocType.TEXT,
		/// <summary>
		/// Target Office Application - Calc
		/// </summary>
		CALC = (int)DocType.CALC,
		/// <summary>
		/// Target Office Application - Presentation
		/// </summary>
		PRESENTATION = (int)DocType.PRESENTATION,
		/// <summary>
		/// Target Office Application - Pdf
		/// </summary>
		PDF = (int)DocType.PDF,
		/// <summary>
		/// Target Office Application - Unknown
		/// </summary>
		UNKNOWN = (int)DocType.UNKNOWN,
		/// <summary>
		/// Target Office Application - Error
		/// </summary>
		ERROR = (int)DocType.ERROR
	};
}
