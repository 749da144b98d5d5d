/*
 * Four integer codes 0–3; SSheet.TITLEMODE_FIXED equals TT_SHEET, value 1.
 */
namespace NordeLor
{
	/// <summary>
	/// XMLTitle
	/// </summary>
	public enum TitleType
	{
		TT_NO_TITLE = 0,
		TT_SHEET = 1,
		TT_TITLE = 2,
		TT_SHEET_TITLE = 3
	};
}
