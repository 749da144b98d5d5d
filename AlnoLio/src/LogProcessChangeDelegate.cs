/*
 * Declares a callback that receives one BWPrcInfo.
 */
namespace AlnoLio
{
	public delegate void LogProcessChangeDelegate(BWPrcInfo p);
}
