using System;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>Event arguments type that has two data objects attached.</summary>
	public class EventArgs<T, U>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="EventArgs{T, U}"/> class.</summary>
		/// <param name="value1">The first value to be carried in the event arguments.</param>
		/// <param name="value2">The second value to be carried in the event arguments.</param>
		[DebuggerStepThrough]
		public EventArgs(T value1, U value2)
		{
			// Both values are fixed at construction and are read-only for receivers.
			this._value1 = value1;
			this._value2 = value2;
		}


		/// <summary>Gets the first value.</summary>
		/// <value>The first value</value>
		/// <remarks>This value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public T Value1
		{
			[DebuggerStepThrough] get { return this._value1; }
		}


		/// <summary>Gets the second value.</summary>
		/// <value>The second value</value>
		/// <remarks>This value was originally published by another party, and no other property influences/determines the value of this property.</remarks>
		public U Value2
		{
			[DebuggerStepThrough] get { return this._value2; }
		}


		/// <summary>
		/// Read-only fields keep the two values unchanged after construction, so every receiver
		/// sees what the raiser passed.
		/// </summary>
		private readonly T _value1;
		private readonly U _value2;
	}
}
