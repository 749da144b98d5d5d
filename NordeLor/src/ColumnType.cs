/*
 * Integer codes 0 to 8, plus -1 for UNDEFINED; XMLTable reuses several.
 */
namespace NordeLor
{
	/// <summary>
	/// Column type
	/// </summary>
	public enum ColumnType
	{
		BLOB = 0,
		CLOB = 1,
		BOOL = 2,
		DATE = 3,
		NUM = 4,
		STRING = 5,
		TIMESTAMP = 6,
		FORMULA = 7,
		CURRENCY = 8,
		UNDEFINED = -1
	};
}
