/*
 * Lays out the answer that creating a miniversion returns through DeviceIoControl; its ID field
 * marshals as two bytes, matching FileMiniVersionID.
 */
using System.Runtime.InteropServices;

namespace Privivio.IO
{
	/// <summary>
	/// The answer of FSCTL_TXFS_CREATE_MINIVERSION.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct FileMiniVersionData
	{
		public ushort StructureVersion;
		public ushort StructureLength;
		public int BaseVersion;
		[MarshalAs(UnmanagedType.U2)]
		public FileMiniVersionID MiniVersionID;
	}
}
