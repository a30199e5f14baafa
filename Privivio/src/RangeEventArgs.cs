/*
 * Read-only event data that names a range: Offset and Length share type T on the base's first two
 * values, and Context is the third.
 */
using System;
using System.Diagnostics;

namespace Privivio
{
	public sealed class RangeEventArgs<T, U> : EventArgs<T, T, U>
	{
		[DebuggerStepThrough]
		public RangeEventArgs(T offset, T length, U context)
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
