using System;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>Event arguments type that has a data object attached and offers cancellation.</summary>
	public class CancelEventArgs<T>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="CancelEventArgs{T}"/> class.</summary>
		/// <param name="value">The value to be carried in the event arguments.</param>
		[DebuggerStepThrough]
		public CancelEventArgs(T value)
		{
			// The value is read-only; only the Cancel flag can be changed by receivers.
			this._value = value;
		}


		/// <summary>Gets the value that is carried in the event arguments.</summary>
		public T Value
		{
			[DebuggerStepThrough] get { return this._value; }
		}


		/// <summary>Gets or sets a value indicating whether the requested operation has been cancelled.</summary>
		/// <value><see langword="true"/> if the requested operation has been cancelled; otherwise, <see langword="false"/>.</value>
		public bool Cancel
		{
			[DebuggerStepThrough] get { return this._cancel; }
			[DebuggerStepThrough] set { this._cancel = value; }
		}


		/// <summary>
		/// Read-only data plus a writable flag lets receivers veto an operation without altering
		/// its input.
		/// </summary>
		private readonly T _value;
		/// <summary>
		/// Starts false, so the operation proceeds unless a receiver cancels it.
		/// </summary>
		private bool _cancel;
	}
}
