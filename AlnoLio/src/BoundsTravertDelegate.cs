using System.Drawing;

namespace AlnoLio
{
	public delegate bool BoundsTravertDelegate(BWElement be, ref Rectangle ber, int x0, int y0);
}
