/*
 * Cancelable event data that names a range: Offset and Length share type T and map onto the base's
 * first two values, and Context maps onto the third.
 */
using System.Diagnostics;

namespace Privivio
{
	public sealed class CancelRangeEventArgs<T, U> : CancelEventArgs<T, T, U>
	{
		[DebuggerStepThrough]
		public CancelRangeEventArgs(T offset, T length, U context)
				: base(offset, length, context)
		{
		}

		public T Offset
		{
			[DebuggerStepThrough]
			get { return Value1; }
		}

		public T Length
		{
			[DebuggerStepThrough]
			get { return Value2; }
		}

		public U Context
		{
			[DebuggerStepThrough]
			get { return Value3; }
		}
	}
}
