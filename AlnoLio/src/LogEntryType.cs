namespace AlnoLio
{
	// Kind of a robot log entry; stored as its number in the log archive.
	public enum LogEntryType
	{
		command,
		trigger,
		response,
		mouse
	}
}
