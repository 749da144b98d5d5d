/*
 * Declares a callback that receives one BWSession.
 */
namespace AlnoLio
{
	public delegate void LogSessionChangeDelegate(BWSession s);
}
