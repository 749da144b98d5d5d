/*
 * The client modes, as an enum with five values.
 */
namespace AlnoLio
{
	public enum ClientMode { desktop, baseline, edit, CM_EDITOR, DESIGN_MODE }
}
