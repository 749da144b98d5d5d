namespace AlnoLio
{
	/// <summary>
	/// The sender of plug-in events: the event processor queues what it sends one command after the
	/// other, never merged into a waiting one.
	/// </summary>
	public class BWEventSerializer
	{
		public static readonly BWEventSerializer Default = new BWEventSerializer();
	}
}
