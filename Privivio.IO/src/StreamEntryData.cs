using System.Runtime.InteropServices;

namespace Privivio.IO
{
	/// <summary>
	/// A stream of a file, as FindFirstStreamW fills it: its size, then its name.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct StreamEntryData
	{
		public uint SizeLow;
		public uint SizeHigh;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
		public char[] Name;
	}
}
