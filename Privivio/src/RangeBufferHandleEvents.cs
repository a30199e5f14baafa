/*
 * Read-only event data that a handler can mark as handled, in two-value and three-value generic
 * forms, plus HandleRangeEventArgs, which names the three values Offset, Length and Context. The
 * values are fixed at construction, and IsHandled, starting false, is the only thing that changes.
 * HandleEventArgs<T> elsewhere shares the name, and the number of type parameters tells the
 * classes apart.
 */
using System;
using System.Diagnostics;

namespace Privivio
{
	public class HandleEventArgs<T, U> : EventArgs
	{
		private readonly T _value1;
		private readonly U _value2;

		/// <summary>
		/// Starts false; as the only writable field, a value set by one handler is seen by every
		/// later handler of the same instance.
		/// </summary>
		private bool _isHandled;

		[DebuggerStepThrough]
		public HandleEventArgs(T value1, U value2)
		{
			_value1 = value1;
			_value2 = value2;
		}

		public T Value1
		{
			[DebuggerStepThrough]
			get { return _value1; }
		}

		public U Value2
		{
			[DebuggerStepThrough]
			get { return _value2; }
		}

		public bool IsHandled
		{
			[DebuggerStepThrough]
			get { return _isHandled; }
			[DebuggerStepThrough]
			set { _isHandled = value; }
		}
	}

	/// <summary>
	/// Silences the analysis rule against more than two type parameters for this three-value form.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
	public class HandleEventArgs<T, U, V> : EventArgs
	{
		private readonly T _value1;
		private readonly U _value2;
		private readonly V _value3;

		private bool _isHandled;

		[DebuggerStepThrough]
		public HandleEventArgs(T value1, U value2, V value3)
		{
			_value1 = value1;
			_value2 = value2;
			_value3 = value3;
		}

		public T Value1
		{
			[DebuggerStepThrough]
			get { return _value1; }
		}

		public U Value2
		{
			[DebuggerStepThrough]
			get { return _value2; }
		}

		public V Value3
		{
			[DebuggerStepThrough]
			get { return _value3; }
		}

		public bool IsHandled
		{
			[DebuggerStepThrough]
			get { return _isHandled; }
			[DebuggerStepThrough]
			set { _isHandled = value; }
		}
	}

	/// <summary>
	/// Passing T twice to the base makes Offset and Length the same type, with Context a separate
	/// third value.
	/// </summary>
	public sealed class HandleRangeEventArgs<T, U> : HandleEventArgs<T, T, U>
	{
		[DebuggerStepThrough]
		public HandleRangeEventArgs(T offset, T length, U context)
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
