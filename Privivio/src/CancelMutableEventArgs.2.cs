using System;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>Event arguments type that has two mutable data objects attached and offers cancellation.</summary>
	public class CancelMutableEventArgs<T, U>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="CancelMutableEventArgs{T, U}"/> class.</summary>
		[DebuggerStepThrough]
		public CancelMutableEventArgs()
		{
			// Both values start at their types' defaults until a receiver assigns them.
			this._value1 = default(T);
			this._value2 = default(U);
		}


		/// <summary>Initializes a new instance of the <see cref="CancelMutableEventArgs{T, U}"/> class.</summary>
		/// <param name="value1">The first value that is mutated by an event receiver.</param>
		/// <param name="value2">The second value that is mutated by an event receiver.</param>
		[DebuggerStepThrough]
		public CancelMutableEventArgs(T value1, U value2)
		{
			this._value1 = value1;
			this._value2 = value2;
		}


		/// <summary>Gets or sets the first value that is mutated by an event receiver.</summary>
		public T Value1
		{
			[DebuggerStepThrough] get { return this._value1; }
			[DebuggerStepThrough] set { this._value1 = value; }
		}


		/// <summary>Gets or sets the second value that is mutated by an event receiver.</summary>
		public U Value2
		{
			[DebuggerStepThrough] get { return this._value2; }
			[DebuggerStepThrough] set { this._value2 = value; }
		}


		/// <summary>Gets or sets a value indicating whether the requested operation has been cancelled.</summary>
		/// <value><see langword="true"/> if the requested operation has been cancelled; otherwise, <see langword="false"/>.</value>
		public bool Cancel
		{
			[DebuggerStepThrough] get { return this._cancel; }
			[DebuggerStepThrough] set { this._cancel = value; }
		}


		/// <summary>
		/// Both values are writable so receivers can return results through them; the raiser reads
		/// them back after the handlers run.
		/// </summary>
		private T _value1;
		private U _value2;
		/// <summary>
		/// Starts false; any one receiver setting it is enough, and a later receiver may set it
		/// back.
		/// </summary>
		private bool _cancel;
	}
}
