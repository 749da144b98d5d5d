/*
 * Vertical placement: top, center or bottom.
 */
namespace AlnoLio
{
	public enum BWVerticalAlignment { Top, Center, Bottom }
}
