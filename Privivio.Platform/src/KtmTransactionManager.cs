/*
 * Wraps a native KTM transaction manager handle. The handle is obtained in one of three ways: by
 * creating a manager with a log file name, by opening one by log file name, or by opening one by
 * id. Each constructor then runs recovery on the handle; if recovery fails, it closes the handle
 * and throws, so a constructed instance always holds a recovered handle. ID and CurrentClock query
 * the native side on every read. Dispose closes the handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
namespace Privivio.Platform {
	public sealed class KtmTransactionManager : DisposableBase {
		readonly SafeKtmTransactionManagerHandle _handle;
		[DebuggerStepThrough]
		public KtmTransactionManager(string logFileName, GenericSecurityDescriptor securityDescriptor,bool isVolatile) {
			// The handle is acquired inside a finally block of a constrained region, so a thread
			// abort cannot separate the native call from the store into _handle.
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally {
				using (var securityAttributes = new SecurityAttributes(securityDescriptor, true)) {
					_handle = NativeMethods.CreateTransactionManager(securityAttributes.Pointer, logFileName, isVolatile, IntPtr.Zero);
				}
				if (_handle.IsInvalid) {
					throw NativeException.Create();
				}
				// Recovery failure throws from the constructor, so the handle just created is
				// closed here, after the error has been read.
				if (!NativeMethods.RecoverTransactionManager(_handle)) {
					NativeException error = NativeException.Create();
					_handle.Dispose();
					throw error;
				}
			}
		}
		/// <summary>
		/// Creates a non-volatile manager with no security descriptor.
		/// </summary>
		[DebuggerStepThrough]
		public KtmTransactionManager(string logFileName) : this(logFileName, null, false) {
		}
		[DebuggerStepThrough]
		public KtmTransactionManager(string logFileName, KtmTransactionManagerAccessRights accessRights) {
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally {
				_handle = NativeMethods.OpenTransactionManager(logFileName, accessRights, IntPtr.Zero);
				if (_handle.IsInvalid) {
					throw NativeException.Create();
				}
				// Recovery failure is handled the same way as in the first constructor: the error
				// is captured first, then the handle is closed before throwing.
				if (!NativeMethods.RecoverTransactionManager(_handle)) {
					NativeException error = NativeException.Create();
					_handle.Dispose();
					throw error;
				}
			}
		}
		[DebuggerStepThrough]
		public KtmTransactionManager(Guid id, KtmTransactionManagerAccessRights accessRights) {
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally {
				_handle = NativeMethods.OpenTransactionManagerById(ref id, accessRights, IntPtr.Zero);
				if (_handle.IsInvalid) {
					throw NativeException.Create();
				}
				if (!NativeMethods.RecoverTransactionManager(_handle)) {
					NativeException error = NativeException.Create();
					_handle.Dispose();
					throw error;
				}
			}
		}
		[DebuggerStepThrough]
		public SafeKtmTransactionManagerHandle DangerousGetHandle() {
			return _handle;
		}
		public Guid ID {
			[DebuggerStepThrough]
			get {
				Guid result;
				if (!NativeMethods.GetTransactionManagerId(_handle, out result)) {
					throw NativeException.Create();
				}
				return result;
			}
		}
		/// <summary>
		/// Reads the manager's current virtual clock fresh on each get and throws if the call
		/// fails.
		/// </summary>
		public long CurrentClock {
			[DebuggerStepThrough]
			get {
				long result;
				if (!NativeMethods.GetCurrentClockTransactionManager(_handle, out result)) {
					throw NativeException.Create();
				}
				return result;
			}
		}
		/// <summary>
		/// The handle is closed only when disposing is true; otherwise SafeHandle finalization
		/// covers it.
		/// </summary>
		[DebuggerStepThrough]
		protected override void Dispose(bool disposing) {
			if (disposing) {
				_handle.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
