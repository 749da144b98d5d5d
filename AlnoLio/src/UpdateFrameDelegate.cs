/*
 * Declares a callback that takes an image, a frame index and a tag, and returns a bool.
 */
using System.Drawing;

namespace AlnoLio
{
	public delegate bool UpdateFrameDelegate(Image img, int frame, object tag);
}
