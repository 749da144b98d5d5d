/*
 * Declares the two modes, never and demand, with default values.
 */
namespace AlnoLio
{
	public enum AppServiceInvoke { never, demand }
}
