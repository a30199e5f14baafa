/*
 * Generic event data with two or three values that handlers may overwrite, so whoever raised the
 * event can read the changed values back from the same instance. Each class has a parameterless
 * constructor that leaves every value at its type's default and one that sets all values. The
 * range event types build on the three-value form.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Privivio
{
	public class MutableEventArgs<T, U> : EventArgs
	{
		private T _value1 = default(T);
		private U _value2 = default(U);

		/// <summary>
		/// Reassigning defaults here repeats the field initializers; either alone gives null for
		/// reference types and zero for numbers.
		/// </summary>
		[DebuggerStepThrough]
		public MutableEventArgs()
		{
			_value1 = default(T);
			_value2 = default(U);
		}

		[DebuggerStepThrough]
		public MutableEventArgs(T value1, U value2)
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
	}

	/// <summary>
	/// Silences the analysis rule against more than two type parameters for this three-value form.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
	public class MutableEventArgs<T, U, V> : EventArgs
	{
		private T _value1 = default(T);
		private U _value2 = default(U);
		private V _value3 = default(V);

		[DebuggerStepThrough]
		public MutableEventArgs()
		{
			_value1 = default(T);
			_value2 = default(U);
			_value3 = default(V);
		}

		[DebuggerStepThrough]
		public MutableEventArgs(T value1, U value2, V value3)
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
	}
}
