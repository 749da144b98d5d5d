/*
 * A callback that takes one BWExtTab and returns a bool.
 */
namespace AlnoLio
{
	public delegate bool BWExtTabDelegate(BWExtTab t);
}
