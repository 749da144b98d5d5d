/*
 * Contract for a channel that takes three callbacks, connects to a URI with a session and a
 * compression mode, and accepts pushed command entries.
 */
using System;

namespace AlnoLio
{
	public interface IBWChannel
	{
		void setCallbacks(BWChannelResponsiveCallback crb, BWChannelDataSetReadyCallback cb, BWChannelClosedCallback ccc);
		void connect(Uri u, BWSession s, BWCompression.Mode cp);
		BWCmdUnit getCurrentUnit();
		void cancel();
		bool useCmdCycles();
		BWChannelType getType();
		void pushRequest(BWCmdEntry ce);
		bool hasPendingRequests();
	}
}
