using System;

namespace Privivio.IO
{
	[Flags]
	public enum MoveFileFlags
	{
		/// <summary>Lets a move to another volume copy the file and delete the source.</summary>
		FallbackToCopy = 0x00000002,
	}
}
