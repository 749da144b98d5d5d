/*
 * Declares a callback that receives a BWXmlConfig and an array of LogErrorEntry.
 */
namespace AlnoLio
{
	public delegate void PlaybackReady(BWXmlConfig cfg, LogErrorEntry[] errs);
}
