/*
 * Fixed-layout record holding a Guid, a state enum marshaled as a 4-byte unsigned value, and
 * reserved fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Privivio.IO {
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8 ) ]
	struct TransactionEntryData {
		public Guid ID;
		[ MarshalAs( UnmanagedType.U4 ) ]
		public TxfTransactionState State;
		public int Reserved1;
		public int Reserved2;
		public long Reserved3;
	}
}
