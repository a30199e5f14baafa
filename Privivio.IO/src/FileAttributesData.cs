using System.IO;
using System.Runtime.InteropServices;

namespace Privivio.IO
{
	/// <summary>
	/// The attributes, times and size of a file, as GetFileAttributesExW fills them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct FileAttributesData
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
	}
}
