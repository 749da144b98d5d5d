/*
 * Declares a callback that receives one cookies string and returns nothing.
 */
namespace AlnoLio
{
	public delegate void CookieInvoker(string cookies);
}
