/*
 * Callback that takes a data string and two ints, tm and responseTime.
 */
namespace AlnoLio
{
	public delegate void BWChannelDataSetReadyCallback(string sdata, int tm, int responseTime);
}
