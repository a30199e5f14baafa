/*
 * Immutable record of a transaction's description, timeout and outcome, fixed when it is
 * constructed.
 */
using System.Diagnostics;
namespace Privivio.Platform {
	public sealed class KtmTransactionInfo {
		readonly string _description;
		readonly int _timeout;
		readonly KtmTransactionOutcome _outcome;
		[DebuggerStepThrough]
		public KtmTransactionInfo(string description, int timeout, KtmTransactionOutcome outcome) {
			_description = description;
			_outcome = outcome;
			_timeout = timeout;
		}
		/// <summary>
		/// When no outcome is given, it records Undetermined.
		/// </summary>
		[DebuggerStepThrough]
		public KtmTransactionInfo(string description, int timeout) : this(description, timeout, KtmTransactionOutcome.Undetermined) {
		}
		public string Description { [DebuggerStepThrough] get { return _description; } }
		public int Timeout { [DebuggerStepThrough] get { return _timeout; } }
		public KtmTransactionOutcome Outcome { [DebuggerStepThrough] get { return _outcome; } }
	}
}
