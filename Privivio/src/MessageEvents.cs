/*
 * Event data that carries one string message in three forms: plain, cancelable, and handleable. In
 * the handleable form, a handler sets IsHandled to mark the message as dealt with. The generic
 * HandleEventArgs<T> stores a read-only value plus a writable flag, and the message classes only
 * add a Message alias over Value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Privivio
{
	public sealed class MessageEventArgs : EventArgs<string>
	{
		[DebuggerStepThrough]
		public MessageEventArgs(string value)
				: base(value)
		{
		}

		public string Message
		{
			[DebuggerStepThrough]
			get { return Value; }
		}
	}

	public sealed class CancelMessageEventArgs : CancelEventArgs<string>
	{
		[DebuggerStepThrough]
		public CancelMessageEventArgs(string value)
				: base(value)
		{
		}

		public string Message
		{
			[DebuggerStepThrough]
			get { return Value; }
		}
	}

	public class HandleEventArgs<T> : EventArgs
	{
		private readonly T _value;
		/// <summary>
		/// Starts false and is the only mutable state, so every handler given this instance sees a
		/// value set by an earlier one.
		/// </summary>
		private bool _isHandled;

		[DebuggerStepThrough]
		public HandleEventArgs(T value)
		{
			_value = value;
		}

		public T Value
		{
			[DebuggerStepThrough]
			get { return _value; }
		}

		public bool IsHandled
		{
			[DebuggerStepThrough]
			get { return _isHandled; }
			[DebuggerStepThrough]
			set { _isHandled = value; }
		}
	}

	public sealed class HandleMessageEventArgs : HandleEventArgs<string>
	{
		[DebuggerStepThrough]
		public HandleMessageEventArgs(string value)
				: base(value)
		{
		}

		public string Message
		{
			[DebuggerStepThrough]
			get { return Value; }
		}
	}
}
