namespace AlnoLio
{
	public class BWEventSerializer
	{
		public static readonly BWEventSerializer Default = new BWEventSerializer();
	}
}
