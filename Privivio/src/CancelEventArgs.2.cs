using System;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>Event arguments type that has two data objects attached and offers cancellation.</summary>
	public class CancelEventArgs<T, U>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="CancelEventArgs{T, U}"/> class.</summary>
		/// <param name="value1">The first value to be carried in the event arguments.</param>
		/// <param name="value2">The second value to be carried in the event arguments.</param>
		[DebuggerStepThrough]
		public CancelEventArgs(T value1, U value2)
		{
			// Both values are fixed at construction; receivers can only set Cancel.
			this._value1 = value1;
			this._value2 = value2;
		}


		/// <summary>Gets the first value that is carried in the event arguments.</summary>
		public T Value1
		{
			[DebuggerStepThrough] get { return this._value1; }
		}


		/// <summary>Gets the second value that is carried in the event arguments.</summary>
		public U Value2
		{
			[DebuggerStepThrough] get { return this._value2; }
		}


		/// <summary>Gets or sets a value indicating whether the requested operation has been cancelled.</summary>
		/// <value><see langword="true"/> if the requested operation has been cancelled; otherwise, <see langword="false"/>.</value>
		public bool Cancel
		{
			[DebuggerStepThrough] get { return this._cancel; }
			[DebuggerStepThrough] set { this._cancel = value; }
		}


		/// <summary>
		/// The two data fields are read-only so receivers cannot change what they are asked to
		/// approve.
		/// </summary>
		private readonly T _value1;
		private readonly U _value2;
		/// <summary>
		/// Starts false; the value left after all receivers have run decides whether the operation
		/// goes ahead.
		/// </summary>
		private bool _cancel;
	}
}
