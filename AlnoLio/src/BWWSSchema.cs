/*
 * Constants for schema type names; XS_BOOLEAN is the boolean type.
 */
namespace AlnoLio
{
	public static class BWWSSchema
	{
		public const string XS_BOOLEAN = "boolean";
	}
}
