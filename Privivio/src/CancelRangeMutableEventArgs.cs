/*
 * Settable form of the cancelable range event data: Offset, Length and Context read and write the
 * base's Value1, Value2 and Value3, so a handler can change the range it was given.
 */
using System.Diagnostics;

namespace Privivio
{
	public sealed class CancelRangeMutableEventArgs<T, U> : CancelMutableEventArgs<T, T, U>
	{
		/// <summary>
		/// Sets nothing itself, leaving the values to the base's parameterless constructor.
		/// </summary>
		[DebuggerStepThrough]
		public CancelRangeMutableEventArgs()
		{
		}

		[DebuggerStepThrough]
		public CancelRangeMutableEventArgs(T offset, T length, U context)
				: base(offset, length, context)
		{
		}

		public T Offset
		{
			[DebuggerStepThrough]
			get { return Value1; }
			[DebuggerStepThrough]
			set { Value1 = value; }
		}

		public T Length
		{
			[DebuggerStepThrough]
			get { return Value2; }
			[DebuggerStepThrough]
			set { Value2 = value; }
		}

		public U Context
		{
			[DebuggerStepThrough]
			get { return Value3; }
			[DebuggerStepThrough]
			set { Value3 = value; }
		}
	}
}
