/*
 * Builds an unmanaged SECURITY_ATTRIBUTES block from a managed security descriptor, which native
 * calls take through Pointer. The descriptor's binary form is copied into a separate native
 * allocation that the structure points to, and Dispose frees both blocks.
 */
namespace Privivio.Platform
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;

    public sealed class SecurityAttributes : DisposableBase
    {
        private readonly IntPtr _saPointer;

        private readonly IntPtr _sdPointer;

        [DebuggerStepThrough]
        public SecurityAttributes(GenericSecurityDescriptor securityDescriptor, bool inheritHandle)
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // With a null descriptor nothing is allocated and both pointers stay zero, so
                // Pointer yields IntPtr.Zero.
                if (securityDescriptor != null)
                {
                    // Three pointer-sized slots hold the length at offset 0, the descriptor
                    // pointer at IntPtr.Size and the inherit flag at twice IntPtr.Size. On 64-bit
                    // that gives 24 bytes with offsets 0, 8 and 16.
                    int length = IntPtr.Size * 3;
                    int binaryLength = securityDescriptor.BinaryLength;
                    _saPointer = Marshal.AllocHGlobal(length);
                    _sdPointer = Marshal.AllocHGlobal(binaryLength);
                    byte[] binaryForm = new byte[binaryLength];
                    securityDescriptor.GetBinaryForm(binaryForm, 0);
                    Marshal.Copy(binaryForm, 0, _sdPointer, binaryLength);
                    Marshal.WriteInt32(_saPointer, 0, length);
                    Marshal.WriteIntPtr(_saPointer, IntPtr.Size, _sdPointer);
                    Marshal.WriteInt32(_saPointer, IntPtr.Size * 2, inheritHandle ? 1 : 0);
                }
            }
        }

        [DebuggerStepThrough]
        protected override void Dispose(bool disposing)
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Freed inside the constrained finally so that a thread abort cannot stop the
                // release of both blocks.
                Marshal.FreeHGlobal(_sdPointer);
                Marshal.FreeHGlobal(_saPointer);
            }
            base.Dispose(disposing);
        }

        public IntPtr Pointer
        {
            [DebuggerStepThrough]
            get
            {
                return _saPointer;
            }
        }
    }
}
