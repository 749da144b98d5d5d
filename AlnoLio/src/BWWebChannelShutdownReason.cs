/*
 * Channel shutdown reasons, each with a fixed numeric value.
 */
namespace AlnoLio
{
	public enum BWWebChannelShutdownReason { KickedBeforeTimeout = 4001, LogicalClose = 4002 }
}
