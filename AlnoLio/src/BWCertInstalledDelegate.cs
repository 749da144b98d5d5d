/*
 * Callback that takes a single bool, res, and returns nothing.
 */
namespace AlnoLio
{
	public delegate void BWCertInstalledDelegate(bool res);
}
