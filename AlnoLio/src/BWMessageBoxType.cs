/*
 * Message box kinds: none, plus error, warning, question and info.
 */
namespace AlnoLio
{
	public enum BWMessageBoxType { none, error, warning, question, info }
}
