/*
 * Exposes, read-only, the figures that a volume's transactional resource manager reports. The
 * constructor keeps the native answer as one struct copy along with a log path. Every property
 * returns one field of that copy unchanged, so nothing here converts, checks or computes a value.
 */
using System;

namespace Privivio.IO
{
	/// <summary>
	/// The figures of a volume's transactional resource manager, from
	/// <see cref="FileSystem.GetResorceManagerInfo"/>.
	/// </summary>
	public sealed class TxfResourceManagerEntry
	{
		/// <summary>
		/// As a value type this is a copy, so later changes to the caller's struct do not show
		/// here.
		/// </summary>
		private readonly TxfResourceManagerEntryData _data;
		/// <summary>
		/// Held beside the struct; it comes from the constructor's caller, not from the data.
		/// </summary>
		private readonly string _logPath;

		internal TxfResourceManagerEntry(TxfResourceManagerEntryData data, string logPath)
		{
			_data = data;
			_logPath = logPath;
		}

		public long TailLsn { get { return _data.TailLsn; } }
		public long CurrentLsn { get { return _data.CurrentLsn; } }
		public long ArchiveTailLsn { get { return _data.ArchiveTailLsn; } }
		public long LogContainerSize { get { return _data.LogContainerSize; } }
		public long HighestVirtualClock { get { return _data.HighestVirtualClock; } }
		public int LogContainerCount { get { return _data.LogContainerCount; } }
		public int LogContainerCountMax { get { return _data.LogContainerCountMax; } }
		public int LogContainerCountMin { get { return _data.LogContainerCountMin; } }
		public int LogGrowthIncrement { get { return _data.LogGrowthIncrement; } }
		public int LogAutoShrinkPercentage { get { return _data.LogAutoShrinkPercentage; } }
		public TxfResourceManagerFlags Flags { get { return _data.Flags; } }
		public TxfResourceManagerMode LoggingMode { get { return _data.LoggingMode; } }
		public TxfResourceManagerState State { get { return _data.State; } }
		public long LogCapacity { get { return _data.LogCapacity; } }
		public long LogFree { get { return _data.LogFree; } }
		public long TopsSize { get { return _data.TopsSize; } }
		public long TopsUsed { get { return _data.TopsUsed; } }
		public long TransactionCount { get { return _data.TransactionCount; } }
		public long OnePCCount { get { return _data.OnePCCount; } }
		public long TwoPCCount { get { return _data.TwoPCCount; } }
		public long NumberLogFileFull { get { return _data.NumberLogFileFull; } }
		public long OldestTransactionAge { get { return _data.OldestTransactionAge; } }
		public Guid Name { get { return _data.Name; } }
		/// <summary>
		/// The only property not read from the struct.
		/// </summary>
		public string LogPath { get { return _logPath; } }
	}
}
