/*
 * Declares a callback that receives a BWCmdUnit and its response string.
 */
namespace AlnoLio
{
	public delegate void LogEndCUDelegate(BWCmdUnit cu, string response);
}
