using System;

namespace Privivio.IO
{
	/// <summary>
	/// What a copy progress routine asks the copy to do next.
	/// </summary>
	public enum CopyProgressResult
	{
		Continue = 0,
		/// <summary>Stops the copy and deletes what was copied.</summary>
		Cancel = 1,
		/// <summary>Stops the copy and keeps what was copied.</summary>
		Stop = 2,
		/// <summary>Goes on without calling the routine again.</summary>
		Quiet = 3,
	}

	/// <summary>
	/// Called as a copy or move proceeds: first as the file's stream begins (reason 1), then after
	/// each chunk (reason 0).
	/// </summary>
	public delegate CopyProgressResult CopyProgressRoutine(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred,
		int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);
}
