/*
 * Enumeration with six event kinds; unknown is zero, and the last is named null through the @
 * escape.
 */
namespace AlnoLio
{
	public enum EventType { unknown, xmlrpc, jscript, cjscript, help, @null }
}
