/*
 * Settable range event data: Offset, Length and Context read and write the base's Value1, Value2
 * and Value3, so a handler can adjust the range.
 */
using System.Diagnostics;

namespace Privivio
{
	public sealed class RangeMutableEventArgs<T, U> : MutableEventArgs<T, T, U>
	{
		/// <summary>
		/// Chains to the base's parameterless constructor, so all three values start at their type
		/// defaults.
		/// </summary>
		[DebuggerStepThrough]
		public RangeMutableEventArgs()
		{
		}

		[DebuggerStepThrough]
		public RangeMutableEventArgs(T offset, T length, U context)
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
