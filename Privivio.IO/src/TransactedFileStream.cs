using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Privivio.IO
{
	/// <summary>
	/// A file stream over a handle that FileSystem opened, plainly or inside a kernel transaction.
	/// </summary>
	public sealed class TransactedFileStream : FileStream
	{
		private readonly string _path;
		private readonly bool _isTransacted;

		/// <param name="isAsync">Whether the caller asked for asynchronous access; the stream opens as the
		/// handle really is, since .NET on Linux sees a handle that it did not open as synchronous.</param>
		internal TransactedFileStream(string path, SafeFileHandle handle, FileAccess access, int bufferSize, bool isAsync, bool isTransacted)
			: base(handle, access, bufferSize, handle.IsAsync)
		{
			_path = path;
			_isTransacted = isTransacted;
		}

		/// <summary>Gets the path that the file was opened with.</summary>
		public string Path
		{
			[DebuggerStepThrough]
			get { return _path; }
		}

		/// <summary>Gets whether the file was opened inside a kernel transaction.</summary>
		public bool IsTransacted
		{
			[DebuggerStepThrough]
			get { return _isTransacted; }
		}
	}
}
