using System;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>Event arguments type that has a mutable data object attached and offers cancellation.</summary>
	public class CancelMutableEventArgs<T>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="CancelMutableEventArgs{T}"/> class.</summary>
		[DebuggerStepThrough]
		public CancelMutableEventArgs()
		{
			// Leaves Value at the type's default, so null for reference types and zero for
			// numbers, until a receiver sets it.
			this._value = default(T);
		}


		/// <summary>Initializes a new instance of the <see cref="CancelMutableEventArgs{T}"/> class.</summary>
		/// <param name="value">The value that is mutated by an event receiver.</param>
		[DebuggerStepThrough]
		public CancelMutableEventArgs(T value)
		{
			this._value = value;
		}


		/// <summary>Gets or sets the value that is mutated by an event receiver.</summary>
		public T Value
		{
			[DebuggerStepThrough] get { return this._value; }
			[DebuggerStepThrough] set { this._value = value; }
		}


		/// <summary>Gets or sets a value indicating whether the requested operation has been cancelled.</summary>
		/// <value><see langword="true"/> if the requested operation has been cancelled; otherwise, <see langword="false"/>.</value>
		public bool Cancel
		{
			[DebuggerStepThrough] get { return this._cancel; }
			[DebuggerStepThrough] set { this._cancel = value; }
		}


		/// <summary>
		/// Value is writable so a receiver can hand a changed value back to the raiser, which reads
		/// it after the event returns.
		/// </summary>
		private T _value;
		/// <summary>
		/// Starts false, so the operation goes ahead unless some receiver sets Cancel.
		/// </summary>
		private bool _cancel;
	}
}
