/*
 * An interface with one method, getHPrc, that returns an int.
 */
namespace AlnoLio
{
	public interface BWHPrcResolver
	{
		int getHPrc();
	}
}
