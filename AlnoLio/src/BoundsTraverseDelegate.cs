/*
 * A callback that takes an element, a rectangle by reference and two ints, and returns a bool.
 */
using System.Drawing;

namespace AlnoLio
{
	public delegate bool BoundsTraverseDelegate(BWElement be, ref Rectangle ber, int x0, int y0);
}
