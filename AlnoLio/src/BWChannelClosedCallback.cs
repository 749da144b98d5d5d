/*
 * Takes the close reason as an int, for example COMM_LOST, -771.
 */
namespace AlnoLio
{
	public delegate void BWChannelClosedCallback(int reason);
}
