/*
 * Declares a callback that receives one BWCmdUnit and returns nothing.
 */
namespace AlnoLio
{
	public delegate void LogBeginCUDelegate(BWCmdUnit cu);
}
