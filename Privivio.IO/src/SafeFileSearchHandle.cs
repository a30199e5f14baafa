using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Privivio.IO
{
	/// <summary>
	/// The handle of a file search; FindClose closes it.
	/// </summary>
	public sealed class SafeFileSearchHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeFileSearchHandle() : base(true) { }

		public SafeFileSearchHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle)
		{
			SetHandle(preexistingHandle);
		}

		[SecurityCritical]
		protected override bool ReleaseHandle()
		{
			return NativeMethods.FindClose(handle);
		}
	}
}
