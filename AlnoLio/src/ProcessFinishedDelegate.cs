/*
 * Declares a callback that receives one BWPrcInfo.
 */
namespace AlnoLio
{
	public delegate void ProcessFinishedDelegate(BWPrcInfo pi);
}
