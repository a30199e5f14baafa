/*
 * Safe handle for a KTM transaction, released with CloseHandle, where zero and minus one are
 * invalid. P/Invoke marshaling uses the private constructor.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Security;
namespace Privivio.Platform {
	public sealed class SafeKtmTransactionHandle : SafeHandleZeroOrMinusOneIsInvalid {
		private SafeKtmTransactionHandle() : base(true) { }
		public SafeKtmTransactionHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle) {
			SetHandle(preexistingHandle);
		}
		[SecurityCritical]
		protected override bool ReleaseHandle() {
			return NativeMethods.CloseHandle(handle);
		}
	}
}
