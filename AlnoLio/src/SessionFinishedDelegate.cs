/*
 * Declares a callback that receives one integer code.
 */
namespace AlnoLio
{
	public delegate void SessionFinishedDelegate(int code);
}
