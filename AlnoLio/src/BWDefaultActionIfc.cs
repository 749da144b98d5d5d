namespace AlnoLio
{
	/// <summary>
	/// Takes a default action type and returns a bool result.
	/// </summary>
	public interface BWDefaultActionIfc
	{
		bool handleDefaultAction(BWDefaultActionType t);
	}
}
