/*
 * Processes a BWMethod for a BWCtrl with extra arguments and returns a bool.
 */
namespace AlnoLio
{
	public interface BWProtocolHandler
	{
		bool process(BWCtrl c, BWMethod mth, params object[] args);
	}
}
