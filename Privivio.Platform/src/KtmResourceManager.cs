/*
 * Wraps a kernel transaction manager resource manager handle. The constructors either create a new
 * resource manager under a transaction manager or open an existing one by GUID, and both then call
 * RecoverResourceManager. Each native failure becomes a NativeException built from the last Win32
 * error, and Dispose closes the owned handle.
 */
namespace Privivio.Platform
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Security.AccessControl;

    public sealed class KtmResourceManager : DisposableBase
    {
        private readonly SafeKtmResourceManagerHandle _handle;
        private readonly Guid _id;

        [DebuggerStepThrough]
        public KtmResourceManager(KtmTransactionManager transactionManager, Guid id, GenericSecurityDescriptor securityDescriptor, bool isVolatile, string description)
        {
            // The work runs in the finally block of an empty try so that a thread abort cannot
            // interrupt it between the native call and storing the handle.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                SecurityAttributes attributes = new SecurityAttributes(securityDescriptor, true);
                // The marshaled security attributes are freed as soon as CreateResourceManager
                // returns or throws, so that native block lives only for this call.
                try
                {
                    _handle = NativeMethods.CreateResourceManager(attributes.Pointer, ref id, isVolatile, transactionManager.DangerousGetHandle(), description);
                }
                finally
                {
                    if (attributes != null)
                    {
                        attributes.Dispose();
                    }
                }
                // NativeException.Create() reads Marshal.GetLastWin32Error, so this check must
                // follow the native call with no other interop in between.
                if (_handle.IsInvalid)
                {
                    throw NativeException.Create();
                }
                // Recovery runs for both created and opened managers, and _id is set only after it
                // succeeds.
                if (!NativeMethods.RecoverResourceManager(_handle))
                {
                    throw NativeException.Create();
                }
                _id = id;
            }
        }

        /// <summary>
        /// Passes a null descriptor, so SecurityAttributes leaves its pointer zero, and makes the
        /// manager non-volatile.
        /// </summary>
        [DebuggerStepThrough]
        public KtmResourceManager(KtmTransactionManager transactionManager, Guid id, string description) : this(transactionManager, id, null, false, description)
        {
        }

        /// <summary>
        /// Opens an existing resource manager by id instead of creating one, then runs the same
        /// validity check and recovery.
        /// </summary>
        [DebuggerStepThrough]
        public KtmResourceManager(KtmTransactionManager transactionManager, Guid id, KtmResourceManagerAccessRights accessRights)
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                _handle = NativeMethods.OpenResourceManager(accessRights, transactionManager.DangerousGetHandle(), ref id);
                if (_handle.IsInvalid)
                {
                    throw NativeException.Create();
                }
                if (!NativeMethods.RecoverResourceManager(_handle))
                {
                    throw NativeException.Create();
                }
                _id = id;
            }
        }

        public KtmNotificationInfo GetNotification(int timeout)
        {
            // The fixed 0x100-byte buffer is read only as one leading KtmEnlistmentNotification,
            // whose Type and VirtualClock are returned.
            using (NativeMemory memory = new NativeMemory(0x100))
            {
                int returnLength;
                if (NativeMethods.GetNotificationResourceManager(_handle, memory.Pointer, memory.Size, timeout, out returnLength))
                {
                    KtmEnlistmentNotification notification = memory.ToStructure<KtmEnlistmentNotification>();
                    return new KtmNotificationInfo(notification.Type, notification.VirtualClock);
                }
            }
            // A false return from the native call yields null, not an exception, so callers must
            // treat null as no notification.
            return null;
        }

        [DebuggerStepThrough]
        public SafeKtmResourceManagerHandle DangerousGetHandle()
        {
            return _handle;
        }

        public Guid ID
        {
            [DebuggerStepThrough]
            get
            {
                return _id;
            }
        }

        [DebuggerStepThrough]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
