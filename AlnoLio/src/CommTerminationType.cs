/*
 * Two integer result constants: Ok is zero and CommUnrecoverableError is negative.
 */
namespace AlnoLio
{
	public static class CommTerminationType
	{
		public const int Ok = 0;
		public const int CommUnrecoverableError = -504;
	}
}
