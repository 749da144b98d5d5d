/*
 * Contract for an observer that is handed BWCmdEntry objects through watchCmdEntry.
 */
namespace AlnoLio
{
	public interface BWCmdEntrySniffer
	{
		void watchCmdEntry(BWCmdEntry e);
	}
}
