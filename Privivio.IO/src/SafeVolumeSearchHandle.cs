using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Privivio.IO
{
	/// <summary>
	/// The handle of a volume search; FindVolumeClose closes it.
	/// </summary>
	public sealed class SafeVolumeSearchHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeVolumeSearchHandle() : base(true) { }

		public SafeVolumeSearchHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle)
		{
			SetHandle(preexistingHandle);
		}

		[SecurityCritical]
		protected override bool ReleaseHandle()
		{
			return NativeMethods.FindVolumeClose(handle);
		}
	}
}
