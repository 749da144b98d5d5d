/*
 * Marker interface that declares no members.
 */
namespace AlnoLio
{
	public interface Validating
	{
	}
}
