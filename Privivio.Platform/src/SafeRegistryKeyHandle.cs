/*
 * Owning wrapper for registry key handles that closes them with RegCloseKey, treating zero and -1
 * as invalid.
 */
namespace Privivio.Platform
{
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Security;

    internal sealed class SafeRegistryKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeRegistryKeyHandle() : base(true)
        {
        }

        public SafeRegistryKeyHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // Values at or above 0x80000000 count as released without calling RegCloseKey.
            // Otherwise release succeeds only when RegCloseKey returns zero.
            long handleValue = handle.ToInt64();
            return ((handleValue >= 0x80000000L) || (NativeMethods.RegCloseKey(handle) == 0));
        }
    }
}
