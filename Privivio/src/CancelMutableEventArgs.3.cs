using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Privivio
{
	/// <summary>Event arguments type that has three mutable data objects attached and offers cancellation.</summary>
	[SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
	public class CancelMutableEventArgs<T, U, V>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="CancelMutableEventArgs{T, U, V}"/> class.</summary>
		[DebuggerStepThrough]
		public CancelMutableEventArgs()
		{
			// All three values start at their types' defaults, null for reference types.
			this._value1 = default(T);
			this._value2 = default(U);
			this._value3 = default(V);
		}


		/// <summary>Initializes a new instance of the <see cref="CancelMutableEventArgs{T, U, V}"/> class.</summary>
		/// <param name="value1">The first value that is mutated by an event receiver.</param>
		/// <param name="value2">The second value that is mutated by an event receiver.</param>
		/// <param name="value3">The third value that is mutated by an event receiver.</param>
		[DebuggerStepThrough]
		public CancelMutableEventArgs(T value1, U value2, V value3)
		{
			this._value1 = value1;
			this._value2 = value2;
			this._value3 = value3;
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


		/// <summary>Gets or sets the third value that is mutated by an event receiver.</summary>
		public V Value3
		{
			[DebuggerStepThrough] get { return this._value3; }
			[DebuggerStepThrough] set { this._value3 = value; }
		}


		/// <summary>Gets or sets a value indicating whether the requested operation has been cancelled.</summary>
		/// <value><see langword="true"/> if the requested operation has been cancelled; otherwise, <see langword="false"/>.</value>
		public bool Cancel
		{
			[DebuggerStepThrough] get { return this._cancel; }
			[DebuggerStepThrough] set { this._cancel = value; }
		}


		/// <summary>
		/// The three values are writable so receivers can pass results back to the raiser. Unlike
		/// the read-only event arguments, nothing here fixes them after construction.
		/// </summary>
		private T _value1;
		private U _value2;
		private V _value3;
		/// <summary>
		/// Starts false; since every receiver sees the same instance, the last one to write Cancel
		/// decides the result.
		/// </summary>
		private bool _cancel;
	}
}
