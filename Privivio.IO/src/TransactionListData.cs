using System.Runtime.InteropServices;

namespace Privivio.IO {
	/// <summary>
	/// The header of FSCTL_TXFS_LIST_TRANSACTIONS; the entries follow it.
	/// </summary>
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8 ) ]
	struct TransactionListData {
		public long TransactionNumber;
		public long BufferSizeRequired;
	}
}
