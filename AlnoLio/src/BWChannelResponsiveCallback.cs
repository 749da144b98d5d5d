/*
 * Callback with no parameters and no result; only the call signals.
 */
namespace AlnoLio
{
	public delegate void BWChannelResponsiveCallback();
}
