/*
 * A callback with no parameters that returns an object.
 */
namespace AlnoLio
{
	public delegate object BWTaskCallback();
}
