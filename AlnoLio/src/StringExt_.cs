/*
 * Extension method that lets a string call BWSysUtils.equalsIgnoreCase as a.equalsIgnoreCase(b).
 */
namespace AlnoLio
{
	public static class StringExt_
	{
		public static bool equalsIgnoreCase(this string a, string b)
		{
			return BWSysUtils.equalsIgnoreCase(a, b);
		}
	}
}
