/*
 * Sequential, 8-byte-packed record of an entry's offset, name flags and file ID.
 */
using System.Runtime.InteropServices;

namespace Privivio.IO {
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8 ) ]
	struct TransactionFileEntryData {
		public long Offset;
		public int NameFlags;
		/// <summary>
		/// With Pack = 8 this long sits at offset 16, leaving four padding bytes after NameFlags.
		/// </summary>
		public long FileID;
		public int Reserved1;
		public int Reserved2;
		public long Reserved3;
	}
}
