/*
 * Fixed-layout record of resource-manager log counters and settings, with its flags, logging mode
 * and state enums marshaled at fixed widths.
 */
using System;
using System.Runtime.InteropServices;

namespace Privivio.IO {
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8 ) ]
	struct TxfResourceManagerEntryData {
		/// <summary>
		/// The long that follows is aligned to offset 8, so four padding bytes come after this int.
		/// </summary>
		public int BytesRequired;
		public long TailLsn;
		public long CurrentLsn;
		public long ArchiveTailLsn;
		public long LogContainerSize;
		public long HighestVirtualClock;
		public int LogContainerCount;
		public int LogContainerCountMax;
		public int LogContainerCountMin;
		public int LogGrowthIncrement;
		public int LogAutoShrinkPercentage;
		[ MarshalAs( UnmanagedType.U4 ) ]
		public TxfResourceManagerFlags Flags;
		/// <summary>
		/// LoggingMode (2 bytes) and Reserved (2 bytes) fill offsets 72 to 75, so State ends at 80
		/// and LogCapacity stays 8-byte aligned.
		/// </summary>
		[ MarshalAs( UnmanagedType.U2 ) ]
		public TxfResourceManagerMode LoggingMode;
		public short Reserved;
		[ MarshalAs( UnmanagedType.U4 ) ]
		public TxfResourceManagerState State;
		public long LogCapacity;
		public long LogFree;
		public long TopsSize;
		public long TopsUsed;
		public long TransactionCount;
		public long OnePCCount;
		public long TwoPCCount;
		public long NumberLogFileFull;
		public long OldestTransactionAge;
		public Guid Name;
		public int LogPathOffset;
	}

	/// <summary>
	/// Each value is a separate bit, so flags combine with |; nothing here stops opposing pairs
	/// such as PreferConsistency and PreferAvailability being set together.
	/// </summary>
	[ Flags ]
	public enum TxfResourceManagerFlags {
		GrowthIsNumber = 0x00000010,
		GrowthIsPercent = 0x00000020,
		LogContainerUnlimited = 0x00000080,
		ResetOnStartup = 0x00004000,
		NoResetOnStartup = 0x00008000,
		PreferConsistency = 0x00010000,
		PreferAvailability = 0x00020000
	}

	/// <summary>
	/// The short base type matches the 2-byte U2 marshaling of LoggingMode.
	/// </summary>
	public enum TxfResourceManagerMode : short {
		Simple = 1,
		Full = 2
	}

	public enum TxfResourceManagerState {
		Stopped = 0,
		Starting = 1,
		Started = 2,
		Stopping = 3
	}
}
