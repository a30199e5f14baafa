namespace Privivio.IO
{
	/// <summary>
	/// A file that a transaction holds, listed by <see cref="FileSystem.GetTransactionFiles"/>.
	/// </summary>
	public sealed class TransactionFileEntry
	{
		private readonly string _name;
		private readonly bool _isCreated;
		private readonly bool _isDeleted;

		internal TransactionFileEntry(string name, bool isCreated, bool isDeleted)
		{
			_name = name;
			_isCreated = isCreated;
			_isDeleted = isDeleted;
		}

		public string Name { get { return _name; } }

		/// <summary>Gets whether the transaction created the file.</summary>
		public bool IsCreated { get { return _isCreated; } }

		/// <summary>Gets whether the transaction deleted the file.</summary>
		public bool IsDeleted { get { return _isDeleted; } }
	}
}
