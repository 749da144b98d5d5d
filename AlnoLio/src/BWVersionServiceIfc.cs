/*
 * Supplies version and build strings.
 */
namespace AlnoLio
{
	public interface BWVersionServiceIfc
	{
		string getVersion();
		string getBuild();
	}
}
