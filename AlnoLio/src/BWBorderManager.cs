/*
 * Wraps a non-null border spec in a BWBorderItem; null returns null.
 */
namespace AlnoLio
{
	public class BWBorderManager
	{
		public static BWBorderItem register(object src, string value)
		{
			if(value == null)
				return null;
			else
				return new BWBorderItem(value, src);
		}
	}
}
