/*
 * A callback that receives a BWMessageBox and returns nothing.
 */
namespace AlnoLio
{
	public delegate void BWMessageBoxInitDelegate(BWMessageBox mb);
}
