/*
 * Turns native error codes into text and exceptions. GetMessage asks the system message table for
 * the code in several languages in turn and falls back to printing the number. ThrowOnWin32Error
 * throws a NativeException for any code other than ERROR_SUCCESS. The COM helpers treat a negative
 * HRESULT as failure and throw a COMException that carries the message from GetMessage.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
namespace Privivio.Platform {
	public static class NativeResult {
		[DebuggerStepThrough]
		public static string GetMessage(int result) {
			return GetMessage(result, CultureInfo.CurrentCulture.LCID);
		}
		[DebuggerStepThrough]
		public static string GetMessage(int result, int languageID) {
			// The capacity is passed as the buffer size, so a message longer than 1024 characters
			// returns zero for that language and the next language is tried.
			var buffer = new StringBuilder(1024);
			// Languages are tried in this order: the requested one, then the UI culture, then the
			// invariant culture, then 1033 (US English).
			var languages = new[] {
				languageID,
				CultureInfo.CurrentUICulture.LCID,
				CultureInfo.InvariantCulture.LCID,
				1033
			};
			foreach (var language in languages) {
				// 0x1000 formats a message from the system table, and 0x200 leaves its inserts
				// such as %1 as they are, since no arguments are passed. A return of zero means no
				// message was found for that language.
				if (NativeMethods.FormatMessageW(0x1200, IntPtr.Zero, result, language, buffer, buffer.Capacity, IntPtr.Zero) != 0) {
					return buffer.ToString().Trim();
				}
			}
			// If no language yields a message, the code is shown in both decimal and hex, for
			// example 5 becomes "5 (0x00000005)" and -2147467259 becomes "-2147467259
			// (0x80004005)".
			return String.Format(CultureInfo.CurrentCulture, "{0} (0x{0:x8})", result);
		}
		[DebuggerStepThrough]
		public static void ThrowOnWin32Error() {
			// Must run right after the failing native call, before another call overwrites the
			// last error.
			ThrowOnWin32Error(Marshal.GetLastWin32Error(), CultureInfo.CurrentCulture.LCID);
		}
		[DebuggerStepThrough]
		public static void ThrowOnWin32Error(int result) {
			ThrowOnWin32Error(result, CultureInfo.CurrentCulture.LCID);
		}
		[DebuggerStepThrough]
		public static void ThrowOnWin32Error(SystemResult result) {
			ThrowOnWin32Error(result, CultureInfo.CurrentCulture.LCID);
		}
		[DebuggerStepThrough]
		public static void ThrowOnWin32Error(int result, int languageId) {
			if (result != (int)SystemResult.ERROR_SUCCESS) {
				throw NativeException.Create(result, languageId);
			}
		}
		[DebuggerStepThrough]
		public static void ThrowOnWin32Error(SystemResult result, int languageId) {
			if (result != SystemResult.ERROR_SUCCESS) {
				throw NativeException.Create((int)result, languageId);
			}
		}
		[DebuggerStepThrough]
		public static bool ComSucceeded(ComResult result) {
			// Tests the HRESULT sign bit: S_FALSE (1) counts as success, and any value with the
			// high bit set is a failure.
			return (int)result >= 0;
		}
		[DebuggerStepThrough]
		public static bool ComFailed(ComResult result) {
			return (int)result < 0;
		}
		[DebuggerStepThrough]
		public static void ThrowOnComError(ComResult result) {
			ThrowOnComError(result, CultureInfo.CurrentCulture.LCID);
		}
		[DebuggerStepThrough]
		public static void ThrowOnComError(ComResult result, int languageId) {
			if (ComFailed(result)) {
				throw new COMException(GetMessage((int)result, languageId), (int)result);
			}
		}
	}
}
