using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Privivio
{
	/// <summary>Event arguments type that has three data objects attached.</summary>
	[SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
	public class EventArgs<T, U, V>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="EventArgs{T, U, V}"/> class.</summary>
		/// <param name="value1">The first value to be carried in the event arguments.</param>
		/// <param name="value2">The second value to be carried in the event arguments.</param>
		/// <param name="value3">The third value to be carried in the event arguments.</param>
		[DebuggerStepThrough]
		public EventArgs(T value1, U value2, V value3)
		{
			// All three values are fixed at construction; use CancelMutableEventArgs when
			// receivers must change them.
			this._value1 = value1;
			this._value2 = value2;
			this._value3 = value3;
		}


		/// <summary>Gets the first value.</summary>
		/// <value>The first value</value>
		/// <remarks>These value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public T Value1
		{
			[DebuggerStepThrough] get { return this._value1; }
		}


		/// <summary>Gets the second value.</summary>
		/// <value>The second value</value>
		/// <remarks>These value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public U Value2
		{
			[DebuggerStepThrough] get { return this._value2; }
		}


		/// <summary>Gets the third value.</summary>
		/// <value>The third value</value>
		/// <remarks>These value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public V Value3
		{
			[DebuggerStepThrough] get { return this._value3; }
		}


		/// <summary>
		/// Read-only fields guarantee every receiver sees the three values as raised, whatever
		/// earlier receivers did.
		/// </summary>
		private readonly T _value1;
		private readonly U _value2;
		private readonly V _value3;
	}
}
