/*
 * Transaction states: unknown, pending and finished.
 */
namespace AlnoLio
{
	public enum BWTransactionState { unknown, pending, finished }
}
