/*
 * Wraps a kernel transaction handle and exposes commit, rollback and information calls on it, each
 * throwing a NativeException when the native call reports failure. The handle comes from one of
 * four places: a newly created transaction, an existing one opened by its identifier, the ambient
 * System.Transactions transaction, or a zero handle for Empty. Dispose releases it.
 */
using Microsoft.Win32.SafeHandles;
using Privivio;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Text;
using System.Transactions;

namespace Privivio.Platform
{
	public sealed class KtmTransaction : DisposableBase
	{
		/// <summary>
		/// Every member passes this handle to the native calls; it is assigned once, in a
		/// constructor.
		/// </summary>
		private readonly SafeKtmTransactionHandle _handle;

		private KtmTransaction(SafeKtmTransactionHandle handle)
		{
			_handle = handle;
		}

		public KtmTransaction(GenericSecurityDescriptor securityDescriptor, bool doNotPromote, int timeout, string description)
		{
			// Doing the work inside a prepared finally block keeps an asynchronous abort from
			// landing between the native call and the field assignment, which would leave the
			// handle unowned.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The security attributes live only for the duration of the create call.
				using (var sa = new SecurityAttributes(securityDescriptor, true))
				{
					_handle = NativeMethods.CreateTransaction(sa.Pointer, IntPtr.Zero, doNotPromote, IntPtr.Zero, IntPtr.Zero, timeout, description);
				}

				// Throwing before the constructor returns means no object with an invalid handle
				// escapes to the caller.
				if (_handle.IsInvalid)
				{
					throw NativeException.Create();
				}
			}
		}

		/// <summary>
		/// Uses no security descriptor, allows promotion, passes a timeout of 0 and keeps the given
		/// description.
		/// </summary>
		public KtmTransaction(string description) 
			: this(null, false, 0, description)
		{ }

		public KtmTransaction(Guid id, KtmTransactionAccessRights accessRights)
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				_handle = NativeMethods.OpenTransaction(accessRights, ref id);
				if (_handle.IsInvalid)
				{
					throw NativeException.Create();
				}
			}
		}

		/// <summary>
		/// Returns null when there is no ambient transaction or when its DTC transaction does not
		/// expose IKernelTransaction; otherwise it wraps the handle that interface hands back.
		/// </summary>
		public static KtmTransaction GetCurrent()
		{
			if (Transaction.Current == null)
			{
				return null;
			}

			var p_DtcTransaction = TransactionInterop.GetDtcTransaction(Transaction.Current) as IKernelTransaction;
			if (p_DtcTransaction == null)
			{
				return null;
			}

			SafeKtmTransactionHandle p_Handle;
			p_DtcTransaction.GetHandle(out p_Handle);
			return new KtmTransaction(p_Handle);
		}

		public static KtmTransaction Empty
		{
			// A new wrapper over a zero handle that it does not own, so disposing it closes
			// nothing.
			get { return new KtmTransaction(new SafeKtmTransactionHandle(IntPtr.Zero, false)); }
		}

		public Guid ID
		{
			get
			{
				Guid p_Guid;
				if (!NativeMethods.GetTransactionId(_handle, out p_Guid))
				{
					throw NativeException.Create();
				}
				return p_Guid;
			}
		}

		public KtmTransactionInfo Info
		{
			get
			{
				KtmTransactionOutcome p_Outcome;
				Int32 p_Timeout;
				// The description is read into a buffer of 256 characters, and that capacity is
				// passed as the buffer length.
				var p_Description = new StringBuilder(256);
				if (!NativeMethods.GetTransactionInformation(_handle, out p_Outcome, IntPtr.Zero, IntPtr.Zero, out p_Timeout, p_Description.Capacity, p_Description))
				{
					throw NativeException.Create();
				}
				return new KtmTransactionInfo(p_Description.ToString(), p_Timeout, p_Outcome);
			}
			set
			{
				// Only the timeout and the description are written; the outcome carried in the
				// value is not sent.
				if (!NativeMethods.SetTransactionInformation(_handle, IntPtr.Zero, IntPtr.Zero, value.Timeout, value.Description))
				{
					throw NativeException.Create();
				}
			}
		}

		public void Commit()
		{
			if (!NativeMethods.CommitTransaction(_handle))
			{
				throw NativeException.Create();
			}
		}

		public void CommitAsync()
		{
			if (!NativeMethods.CommitTransactionAsync(_handle))
			{
				throw NativeException.Create();
			}
		}

		public void Rollback()
		{
			if (!NativeMethods.RollbackTransaction(_handle))
			{
				throw NativeException.Create();
			}
		}

		public void RollbackAsync()
		{
			if (!NativeMethods.RollbackTransactionAsync(_handle))
			{
				throw NativeException.Create();
			}
		}

		public SafeKtmTransactionHandle DangerousGetHandle() 
		{ 
			return this._handle; 
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The handle is released only on explicit dispose; during finalization the safe
				// handle releases itself.
				_handle.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
