/*
 * Callback that takes one element as object and returns a bool.
 */
namespace AlnoLio
{
	public delegate bool ArrayChangeDelegate(object elem);
}
