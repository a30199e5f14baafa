/*
 * Event data whose values and handled flag are all writable, in two-value and three-value generic
 * forms, with HandleRangeMutableEventArgs naming the three values Offset, Length and Context. A
 * handler can both rewrite the values and set IsHandled. The code that raised the event sees both
 * changes on the same instance once the handlers return. The parameterless constructors leave the
 * values at their type defaults and IsHandled false.
 */
using System;
using System.Diagnostics;

namespace Privivio
{
	public class HandleMutableEventArgs<T, U> : EventArgs
	{
		private T _value1 = default(T);
		private U _value2 = default(U);
		/// <summary>
		/// Never set by the constructors, so it always starts false whichever constructor is used.
		/// </summary>
		private bool _isHandled;

		[DebuggerStepThrough]
		public HandleMutableEventArgs()
		{
			_value1 = default(T);
			_value2 = default(U);
		}

		[DebuggerStepThrough]
		public HandleMutableEventArgs(T value1, U value2)
		{
			_value1 = value1;
			_value2 = value2;
		}

		public T Value1
		{
			[DebuggerStepThrough]
			get { return _value1; }
			[DebuggerStepThrough]
			set { _value1 = value; }
		}

		public U Value2
		{
			[DebuggerStepThrough]
			get { return _value2; }
			[DebuggerStepThrough]
			set { _value2 = value; }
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
	public class HandleMutableEventArgs<T, U, V> : EventArgs
	{
		private T _value1 = default(T);
		private U _value2 = default(U);
		private V _value3 = default(V);
		private bool _isHandled;

		[DebuggerStepThrough]
		public HandleMutableEventArgs()
		{
			_value1 = default(T);
			_value2 = default(U);
			_value3 = default(V);
		}

		[DebuggerStepThrough]
		public HandleMutableEventArgs(T value1, U value2, V value3)
		{
			_value1 = value1;
			_value2 = value2;
			_value3 = value3;
		}

		public T Value1
		{
			[DebuggerStepThrough]
			get { return _value1; }
			[DebuggerStepThrough]
			set { _value1 = value; }
		}

		public U Value2
		{
			[DebuggerStepThrough]
			get { return _value2; }
			[DebuggerStepThrough]
			set { _value2 = value; }
		}

		public V Value3
		{
			[DebuggerStepThrough]
			get { return _value3; }
			[DebuggerStepThrough]
			set { _value3 = value; }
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
	/// The base is closed as &lt;T, T, U&gt;, so Offset and Length share one type; for int and a
	/// reference type, the parameterless constructor starts them at 0, 0 and null.
	/// </summary>
	public sealed class HandleRangeMutableEventArgs<T, U> : HandleMutableEventArgs<T, T, U>
	{
		[DebuggerStepThrough]
		public HandleRangeMutableEventArgs()
		{
		}

		[DebuggerStepThrough]
		public HandleRangeMutableEventArgs(T offset, T length, U context)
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
