/*
 * Declares a callback with a BWXmlConfig, current and total counts and one further integer.
 */
namespace AlnoLio
{
	public delegate void PlaybackProgress(BWXmlConfig cfg, int cur, int total, int x);
}
