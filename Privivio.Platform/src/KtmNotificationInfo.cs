/*
 * Immutable pair of a notification type and its virtual clock value, set at construction and read
 * through two getters.
 */
using System.Diagnostics;
namespace Privivio.Platform {
	public sealed class KtmNotificationInfo {
		readonly KtmEnlistmentNotificationType _type;
		readonly long _virtualClock;
		[DebuggerStepThrough]
		public KtmNotificationInfo(KtmEnlistmentNotificationType type, long virtualClock) {
			_type = type;
			_virtualClock = virtualClock;
		}
		public KtmEnlistmentNotificationType Type { [DebuggerStepThrough] get { return _type; } }
		public long VirtualClock { [DebuggerStepThrough] get { return _virtualClock; } }
	}
}
