using System;

namespace Privivio.IO
{
	[Flags]
	public enum CopyFileFlags
	{
		/// <summary>Refuses to overwrite an existing target.</summary>
		FailIfExists = 0x00000001,
	}
}
