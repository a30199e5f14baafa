/*
 * Wraps one native KTM enlistment handle. The handle comes either from CreateEnlistment, which
 * joins a resource manager to a transaction, or from OpenEnlistment, which opens an existing
 * enlistment by id. Each operation passes the handle to a single native call and throws a
 * NativeException when that call returns false. Most operations have two forms: one passes a
 * virtual clock value by reference, and the other passes a null pointer instead. Disposing the
 * instance closes the handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
namespace Privivio.Platform {
	public sealed class KtmEnlistment : DisposableBase {
		/// <summary>
		/// Assigned once by a constructor, used by every method, and closed in Dispose.
		/// </summary>
		readonly SafeKtmEnlistmentHandle _handle;
		[DebuggerStepThrough]
		public KtmEnlistment(KtmResourceManager resourceManager, KtmTransaction transaction,
			GenericSecurityDescriptor securityDescriptor, KtmEnlistmentNotificationType notificationMask, bool isSuperior) {
			// The empty try with the work placed in finally is a constrained region. A thread
			// abort cannot land between the native create and the store into _handle, so the new
			// handle cannot be lost.
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally {
				// The security attributes are only needed for the native call, so they are
				// disposed before the handle is checked.
				using (var securityAttributes = new SecurityAttributes(securityDescriptor, true)) {
					_handle = NativeMethods.CreateEnlistment(securityAttributes.Pointer, resourceManager.DangerousGetHandle(), transaction.DangerousGetHandle(), notificationMask, isSuperior, IntPtr.Zero);
				}
				if (_handle.IsInvalid) {
					throw NativeException.Create();
				}
			}
		}
		/// <summary>
		/// Asks for all five notification types, with no security descriptor, as a non-superior
		/// enlistment.
		/// </summary>
		[DebuggerStepThrough]
		public KtmEnlistment(KtmResourceManager resourceManager, KtmTransaction transaction) :
			this(resourceManager, transaction, null, KtmEnlistmentNotificationType.PrePrepare | KtmEnlistmentNotificationType.Prepare | KtmEnlistmentNotificationType.Commit | KtmEnlistmentNotificationType.Rollback | KtmEnlistmentNotificationType.Recover, false) {
		}
		[DebuggerStepThrough]
		public KtmEnlistment(KtmResourceManager resourceManager, Guid id, KtmEnlistmentAccessRights accessRights) {
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally {
				// The id is a local copy, passed by reference because the native call takes a
				// pointer to the GUID.
				_handle = NativeMethods.OpenEnlistment(accessRights, resourceManager.DangerousGetHandle(), ref id);
				if (_handle.IsInvalid) {
					throw NativeException.Create();
				}
			}
		}
		/// <summary>
		/// The clock value is handed to the native call by reference. The overload below passes
		/// IntPtr.Zero when there is no clock to report.
		/// </summary>
		[DebuggerStepThrough]
		public void PrePrepareComplete(long virtualClock) {
			if (!NativeMethods.PrePrepareComplete(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void PrePrepareComplete() {
			if (!NativeMethods.PrePrepareComplete(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void PrepareComplete(long virtualClock) {
			if (!NativeMethods.PrepareComplete(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void PrepareComplete() {
			if (!NativeMethods.PrepareComplete(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void CommitComplete(long virtualClock) {
			if (!NativeMethods.CommitComplete(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void CommitComplete() {
			if (!NativeMethods.CommitComplete(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void RollbackComplete(long virtualClock) {
			if (!NativeMethods.RollbackComplete(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void RollbackComplete() {
			if (!NativeMethods.RollbackComplete(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		/// <summary>
		/// The *Complete methods above acknowledge a notification for their phase. PrePrepare,
		/// Prepare, Commit and Rollback instead request that phase for this enlistment.
		/// </summary>
		[DebuggerStepThrough]
		public void PrePrepare(long virtualClock) {
			if (!NativeMethods.PrePrepareEnlistment(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void PrePrepare() {
			if (!NativeMethods.PrePrepareEnlistment(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void Prepare(long virtualClock) {
			if (!NativeMethods.PrepareEnlistment(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void Prepare() {
			if (!NativeMethods.PrepareEnlistment(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void Commit(long virtualClock) {
			if (!NativeMethods.CommitEnlistment(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void Commit() {
			if (!NativeMethods.CommitEnlistment(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void Rollback(long virtualClock) {
			if (!NativeMethods.RollbackEnlistment(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void Rollback() {
			if (!NativeMethods.RollbackEnlistment(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		/// <summary>
		/// Unlike the others, this has no clock overload and always passes a null pointer.
		/// </summary>
		[DebuggerStepThrough]
		public void Recover() {
			if (!NativeMethods.RecoverEnlistment(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void ReadOnly(long virtualClock) {
			if (!NativeMethods.ReadOnlyEnlistment(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void ReadOnly() {
			if (!NativeMethods.ReadOnlyEnlistment(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void SinglePhaseReject(long virtualClock) {
			if (!NativeMethods.SinglePhaseReject(_handle, ref virtualClock)) {
				throw NativeException.Create();
			}
		}
		[DebuggerStepThrough]
		public void SinglePhaseReject() {
			if (!NativeMethods.SinglePhaseReject(_handle, IntPtr.Zero)) {
				throw NativeException.Create();
			}
		}
		/// <summary>
		/// Returns the wrapper's own handle object, so disposing this enlistment also closes it for
		/// anyone holding the result.
		/// </summary>
		[DebuggerStepThrough]
		public SafeKtmEnlistmentHandle DangerousGetHandle() {
			return _handle;
		}
		/// <summary>
		/// Queries the native side on every read and throws if the query fails.
		/// </summary>
		public Guid ID {
			[DebuggerStepThrough]
			get {
				Guid result;
				if (!NativeMethods.GetEnlistmentId(_handle, out result)) {
					throw NativeException.Create();
				}
				return result;
			}
		}
		/// <summary>
		/// The handle is closed only on explicit disposal. On the finalizer path the SafeHandle's
		/// own finalization releases it.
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
