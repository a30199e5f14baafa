/*
 * Event data through which a handler reports, via IsHandled, that it dealt with the event; the
 * flag starts false.
 */
namespace Privivio
{
	using System;
	using System.Diagnostics;

	public class HandleEventArgs : EventArgs
	{
		private bool _isHandled;

		[DebuggerStepThrough()]
		public HandleEventArgs()
		{
		}

		public bool IsHandled
		{
			[DebuggerStepThrough()]
			get { return _isHandled; }
			[DebuggerStepThrough()]
			set { _isHandled = value; }
		}
	}
}
