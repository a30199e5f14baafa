/*
 * Safe handle for a KTM resource manager, closed with CloseHandle; both zero and minus one count
 * as invalid. The private constructor lets P/Invoke marshal returned handles.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Security;
namespace Privivio.Platform {
	public sealed class SafeKtmResourceManagerHandle : SafeHandleZeroOrMinusOneIsInvalid {
		private SafeKtmResourceManagerHandle() : base(true) { }
		public SafeKtmResourceManagerHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle) {
			SetHandle(preexistingHandle);
		}
		[SecurityCritical]
		protected override bool ReleaseHandle() {
			return NativeMethods.CloseHandle(handle);
		}
	}
}
