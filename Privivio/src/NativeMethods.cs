/*
 * Declares the kernel32 entry points and flag values that managed code needs to call
 * FormatMessageW and GetProcAddress.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Privivio
{
	/// <summary>
	/// Win32 functions that Privivio calls.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// This flag leaves %1-style inserts in the message as text, so no argument array has to be
		/// passed.
		/// </summary>
		internal const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
		internal const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern int FormatMessageW(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);

		/// <summary>
		/// GetProcAddress takes the export name as an ANSI string, so this binds with CharSet.Ansi
		/// under its exact name.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		internal static extern IntPtr GetProcAddress(IntPtr module, string procName);
	}
}
