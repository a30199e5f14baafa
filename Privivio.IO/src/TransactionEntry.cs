using System;

namespace Privivio.IO
{
	/// <summary>
	/// An active transaction of a volume, listed by <see cref="FileSystem.GetTransactions"/>.
	/// </summary>
	public sealed class TransactionEntry
	{
		private readonly Guid _id;
		private readonly TxfTransactionState _state;

		internal TransactionEntry(Guid id, TxfTransactionState state)
		{
			_id = id;
			_state = state;
		}

		public Guid ID { get { return _id; } }

		public TxfTransactionState State { get { return _state; } }
	}
}
