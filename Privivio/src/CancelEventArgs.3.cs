using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Privivio
{
	/// <summary>Event arguments type that has three data objects attached and offers cancellation.</summary>
	[SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
	public class CancelEventArgs<T, U, V>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="CancelEventArgs{T, U, V}"/> class.</summary>
		/// <param name="value1">The first value to be carried in the event arguments.</param>
		/// <param name="value2">The second value to be carried in the event arguments.</param>
		/// <param name="value3">The third value to be carried in the event arguments.</param>
		[DebuggerStepThrough]
		public CancelEventArgs(T value1, U value2, V value3)
		{
			// All three values are fixed at construction; receivers can only set Cancel.
			this._value1 = value1;
			this._value2 = value2;
			this._value3 = value3;
		}


		/// <summary>Gets the first value that is carried in the event arguments.</summary>
		/// <remarks>These value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public T Value1
		{
			[DebuggerStepThrough] get { return this._value1; }
		}


		/// <summary>Gets the second value that is carried in the event arguments.</summary>
		/// <remarks>These value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public U Value2
		{
			[DebuggerStepThrough] get { return this._value2; }
		}


		/// <summary>Gets the third value that is carried in the event arguments.</summary>
		/// <remarks>These value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public V Value3
		{
			[DebuggerStepThrough] get { return this._value3; }
		}


		/// <summary>Gets or sets a value indicating whether the requested operation has been cancelled.</summary>
		/// <value><see langword="true"/> if the requested operation has been cancelled; otherwise, <see langword="false"/>.</value>
		public bool Cancel
		{
			[DebuggerStepThrough] get { return this._cancel; }
			[DebuggerStepThrough] set { this._cancel = value; }
		}


		/// <summary>
		/// The data is read-only, so cancellation is the only feedback a receiver can give.
		/// </summary>
		private readonly T _value1;
		private readonly U _value2;
		private readonly V _value3;
		/// <summary>
		/// Starts false, so the operation goes ahead unless a receiver sets it.
		/// </summary>
		private bool _cancel;
	}
}
