/*
 * Enumeration with two members, none (zero, the default) and postinit.
 */
namespace AlnoLio
{
	public enum InitState { none, postinit }
}
