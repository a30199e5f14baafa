/*
 * Turns Windows error codes and COM HRESULT values into readable messages and exceptions.
 * NativeResult.GetMessage asks the system for message text, and falls back to the number itself
 * when no lookup succeeds. NativeException.Create and the ThrowOnWin32Error helpers wrap that text
 * in an exception that carries the code in HResult. A zero code or ERROR_SUCCESS throws nothing,
 * and a COM result counts as failed only when negative.
 */
namespace Privivio
{
	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Text;

	[Serializable()]
	public sealed class NativeException : SystemException
	{
		public NativeException()
		{
		}

		public NativeException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Keeps the native code in HResult so handlers can read the original error number.
		/// </summary>
		public NativeException(string message, int result)
			: base(message)
		{
			HResult = result;
		}

		public NativeException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		private NativeException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context
			)
			: base(info, context)
		{
		}

		public static NativeException Create(int result, int languageId)
		{
			return new NativeException(NativeResult.GetMessage(result, languageId), result);
		}

		public static NativeException Create(int result)
		{
			return Create(result, CultureInfo.CurrentCulture.LCID);
		}

		/// <summary>
		/// Reads the last Win32 error recorded for the thread, so it must be called directly after
		/// the failing P/Invoke call, before another call can overwrite it.
		/// </summary>
		public static NativeException Create()
		{
			return Create(Marshal.GetLastWin32Error(), CultureInfo.CurrentCulture.LCID);
		}
	}

	public static class NativeResult
	{
		public static string GetMessage(int result)
		{
			return GetMessage(result, CultureInfo.CurrentCulture.LCID);
		}

		/// <summary>
		/// Tries the requested language, then the UI culture, the invariant culture and English,
		/// and returns the first system message found, trimmed. If every lookup fails, it returns
		/// the code in decimal and hex; for example, -1 gives "-1 (0xffffffff)".
		/// </summary>
		public static string GetMessage(int result, int languageID)
		{
			StringBuilder	message = new StringBuilder(1024);
			foreach (int lcid in new int[]
				{
					languageID,
					CultureInfo.CurrentUICulture.LCID,
					CultureInfo.InvariantCulture.LCID,
					1033	// English
				}
				)
				if (NativeMethods.FormatMessageW(
						NativeMethods.FORMAT_MESSAGE_FROM_SYSTEM | NativeMethods.FORMAT_MESSAGE_IGNORE_INSERTS,
						IntPtr.Zero,
						result,
						lcid,
						message, message.Capacity,
						IntPtr.Zero
						) != 0
					)
					return message.ToString().Trim();
			return string.Format(CultureInfo.CurrentCulture, "{0} (0x{0:x8})", result);
		}

		public static void ThrowOnWin32Error()
		{
			ThrowOnWin32Error(Marshal.GetLastWin32Error(), CultureInfo.CurrentCulture.LCID);
		}

		public static void ThrowOnWin32Error(int result)
		{
			ThrowOnWin32Error(result, CultureInfo.CurrentCulture.LCID);
		}

		public static void ThrowOnWin32Error(SystemResult result)
		{
			ThrowOnWin32Error(result, CultureInfo.CurrentCulture.LCID);
		}

		public static void ThrowOnWin32Error(int result, int languageId)
		{
			if (result != 0)
				throw NativeException.Create(result, languageId);
		}

		public static void ThrowOnWin32Error(SystemResult result, int languageId)
		{
			if (result != SystemResult.ERROR_SUCCESS)
				throw NativeException.Create((int)result, languageId);
		}

		/// <summary>
		/// Follows the HRESULT sign rule: any non-negative value, including non-zero success codes,
		/// counts as success.
		/// </summary>
		public static bool ComSucceeded(ComResult result)
		{
			return (int)result >= 0;
		}

		public static bool ComFailed(ComResult result)
		{
			return (int)result < 0;
		}

		public static void ThrowOnComError(ComResult result)
		{
			ThrowOnComError(result, CultureInfo.CurrentCulture.LCID);
		}

		/// <summary>
		/// Throws COMException rather than NativeException, carrying the system message and the
		/// HRESULT.
		/// </summary>
		public static void ThrowOnComError(ComResult result, int languageId)
		{
			if (ComFailed(result))
				throw new COMException(GetMessage((int)result, languageId), (int)result);
		}
	}
}
