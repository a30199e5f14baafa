/*
 * Read-only progress event data: Total and Complete share type T on the base's first two values,
 * and Context holds the third value.
 */
using System;
using System.Diagnostics;

namespace Privivio
{
	public sealed class ProgressEventArgs<T, U> : EventArgs<T, T, U>
	{
		[DebuggerStepThrough]
		public ProgressEventArgs(T total, T complete, U context)
				: base(total, complete, context)
		{
		}

		public T Total
		{
			[DebuggerStepThrough]
			get { return Value1; }
		}

		public T Complete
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
