using System;

namespace Privivio.IO
{
	/// <summary>
	/// What a volume's file system supports.
	/// </summary>
	[Flags]
	public enum FileSystemFlags
	{
		CaseSensitiveSearch = 0x00000001,
		CasePreservedNames = 0x00000002,
		UnicodeOnDisk = 0x00000004,
		ReadOnlyVolume = 0x00080000,
		SupportsTransactions = 0x00200000,
		SupportsHardLinks = 0x00400000,
	}
}
