namespace AlnoLio
{
	/// <summary>
	/// Single member; switches over it have one case.
	/// </summary>
	public enum BWDefaultActionType { DEFAULT_BUTTON }
}
