/*
 * Sequential record of a transaction Guid and three longs; with no padding between fields, it
 * takes 40 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Privivio.IO {
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8 ) ]
	struct TransactionFileListData {
		public Guid TransactionID;
		public long FileNumber;
		public long BufferSizeRequired;
		public long Offset;
	}
}
