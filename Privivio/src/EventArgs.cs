using System;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>Event arguments type that has a data object attached.</summary>
	public class EventArgs<T>
		: EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="EventArgs{T}"/> class.</summary>
		/// <param name="value">The value that to be carried in the event arguments.</param>
		[DebuggerStepThrough]
		public EventArgs(T value)
		{
			// The value is fixed at construction; receivers can only read it.
			this._value = value;
		}


		/// <summary>Gets the value.</summary>
		public T Value
		{
			[DebuggerStepThrough] get { return this._value; }
		}


		private readonly T _value;
	}
}
