using System;

namespace Privivio.IO
{
	/// <summary>
	/// Generic access rights of a file handle.
	/// </summary>
	[Flags]
	public enum FileAccessRights
	{
		GenericRead = unchecked((int)0x80000000),
		GenericWrite = 0x40000000,
		GenericAll = 0x10000000,
	}
}
