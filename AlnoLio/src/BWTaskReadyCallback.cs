/*
 * A callback that receives an object result and returns nothing.
 */
namespace AlnoLio
{
	public delegate void BWTaskReadyCallback(object result);
}
