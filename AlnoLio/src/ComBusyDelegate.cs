/*
 * Declares a callback type that takes one boolean flag and returns nothing.
 */
namespace AlnoLio
{
	public delegate void ComBusyDelegate(bool b);
}
