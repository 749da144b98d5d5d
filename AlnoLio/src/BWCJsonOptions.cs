/*
 * Holds two strings, success and error, as public fields.
 */
namespace AlnoLio
{
	public class BWCJsonOptions
	{
		public string success;
		public string error;
	}
}
