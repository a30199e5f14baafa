/*
 * Transaction states numbered 0 to 3; a default-initialized field reads as None.
 */
namespace Privivio.IO {
	public enum TxfTransactionState {
		None = 0,
		Active = 1,
		Prepared = 2,
		NotActive = 3
	}
}
