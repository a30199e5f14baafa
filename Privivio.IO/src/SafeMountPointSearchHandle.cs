using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Privivio.IO
{
	/// <summary>
	/// The handle of a mount point search; FindVolumeMountPointClose closes it.
	/// </summary>
	public sealed class SafeMountPointSearchHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeMountPointSearchHandle() : base(true) { }

		public SafeMountPointSearchHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle)
		{
			SetHandle(preexistingHandle);
		}

		[SecurityCritical]
		protected override bool ReleaseHandle()
		{
			return NativeMethods.FindVolumeMountPointClose(handle);
		}
	}
}
