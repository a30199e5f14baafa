/*
 * Calls SetErrorMode with SEM_FAILCRITICALERRORS so that critical-error dialogs are not shown.
 */
namespace Privivio.Platform {
	public static class OSBehavior {
		public static void SuppressErrorDialogs() {
			NativeMethods.SetErrorMode(1);
		}
	}
}
