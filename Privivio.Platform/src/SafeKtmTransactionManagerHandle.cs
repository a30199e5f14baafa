/*
 * Owns a transaction manager handle that is invalid at 0 or -1 and is closed with CloseHandle on
 * release; interop marshalling uses the private constructor to create an owning instance.
 */
using Microsoft.Win32.SafeHandles;
using Privivio;
using System;

namespace Privivio.Platform
{
	public sealed class SafeKtmTransactionManagerHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeKtmTransactionManagerHandle()
			: base(true)
		{ }

		public SafeKtmTransactionManagerHandle(IntPtr preexistingHandle, bool ownsHandle)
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
