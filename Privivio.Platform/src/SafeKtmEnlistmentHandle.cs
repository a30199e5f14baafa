/*
 * Owns a handle that counts as invalid when it is 0 or -1 and is closed with CloseHandle on
 * release; the private constructor lets interop marshalling create an owning instance.
 */
using Microsoft.Win32.SafeHandles;
using Privivio;
using System;

namespace Privivio.Platform
{
	public sealed class SafeKtmEnlistmentHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeKtmEnlistmentHandle()
			: base(true)
		{ }

		public SafeKtmEnlistmentHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle)
		{
			base.SetHandle(preexistingHandle);
		}

		[System.Security.SecurityCritical]
		protected override bool ReleaseHandle()
		{
			return NativeMethods.CloseHandle(base.handle);
		}
	}
}
