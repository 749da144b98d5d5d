/*
 * Declares a callback with a busy flag and an untyped handle object.
 */
namespace AlnoLio
{
	public delegate void SessionBusyDelegate(bool busy, object handle);
}
