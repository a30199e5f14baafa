using System.IO;
using System.Runtime.InteropServices;

namespace Privivio.IO
{
	/// <summary>
	/// A file found by a search, as FindFirstFileW and FindNextFileW fill it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct FileEntryData
	{
		public FileAttributes Attributes;
		public uint CreationTimeLow;
		public uint CreationTimeHigh;
		public uint LastAccessTimeLow;
		public uint LastAccessTimeHigh;
		public uint LastWriteTimeLow;
		public uint LastWriteTimeHigh;
		public uint SizeHigh;
		public uint SizeLow;
		public uint Reserved0;
		public uint Reserved1;
		/// <summary>The file name, ended by a null character.</summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
		public char[] Name;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
		public char[] AlternateName;
	}
}
