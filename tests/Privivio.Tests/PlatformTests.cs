/*
 * Exercises the platform wrappers: restart registration, error-dialog suppression, reading
 * structures and strings from native memory at byte offsets, and turning Win32 and COM result
 * codes into messages and exceptions.
 */
using System;
using System.Runtime.InteropServices;
using Privivio.Platform;
using Xunit;

namespace Privivio.Tests
{
	using NativeMemory = Privivio.Platform.NativeMemory;
	using NativeResult = Privivio.Platform.NativeResult;
	using NativeException = Privivio.Platform.NativeException;

	public class PlatformTests
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct Named
		{
			public int Number;
			public string Name;
		}

		[Fact]
		public void ApplicationRestartRegistersAndRefusesLongCommandLines()
		{
			ApplicationRestartManager.Register("/restarted", ApplicationRestartFlags.NotOnApplicationHang);
			ApplicationRestartManager.Unregister();
			// A 1025-character command line is refused with a COMException rather than cut short.
			COMException error = Assert.Throws<COMException>(() => ApplicationRestartManager.Register(new string('x', 1025), ApplicationRestartFlags.Always));
			Assert.Equal(unchecked((int)0x80070057), error.HResult);
		}

		[Fact]
		public void SuppressErrorDialogsSetsTheErrorMode()
		{
			// Only checks that the call returns without throwing.
			OSBehavior.SuppressErrorDialogs();
		}

		[Fact]
		public void PlatformNativeMemoryReadsAtOffsets()
		{
			using (NativeMemory memory = new NativeMemory(64))
			{
				// Name marshals as a pointer to a separately allocated string, so DestroyStructure
				// runs before CopyFrom overwrites the block.
				memory.FromStructure(new Named { Number = 3, Name = "alpha" }, false);
				Assert.Equal("alpha", memory.ToStructure<Named>().Name);
				memory.DestroyStructure<Named>();

				memory.CopyFrom("xxhello\0".ToCharArray(), 0, 8);
				// The offset counts bytes, so 4 skips the two UTF-16 characters "xx", while the
				// length argument counts characters.
				Assert.Equal("hello", memory.ToUnicodeString(4));
				Assert.Equal("he", memory.ToUnicodeString(4, 2));
			}
			using (NativeMemory ansi = NativeMemory.FromGlobalStringAnsi("abcdef"))
			{
				// In ANSI text one byte is one character, so offset 2 skips "ab".
				Assert.Equal("cdef", ansi.ToAnsiString(2));
				Assert.Equal("cd", ansi.ToAnsiString(2, 2));
				Assert.Equal("abcdef", ansi.ToAnsiString());
			}
		}

		[Fact]
		public void PlatformNativeResultNamesCodes()
		{
			Assert.Equal("The file does not exist.", NativeResult.GetMessage(2));
			// A code with no system message comes back as its decimal and eight-digit hex forms,
			// 4321 being 0x10e1.
			Assert.Equal("4321 (0x000010e1)", NativeResult.GetMessage(4321));
			Assert.Equal("No message is known for code %1.", NativeResult.GetMessage(317));
			NativeResult.ThrowOnWin32Error(SystemResult.ERROR_SUCCESS);
			// HResult carries the raw Win32 code 6.
			Assert.Equal(6, Assert.Throws<NativeException>(() => NativeResult.ThrowOnWin32Error(6)).HResult);
			Assert.True(NativeResult.ComFailed((ComResult)(-1)));
			Assert.True(NativeResult.ComSucceeded((ComResult)0));
			Assert.Throws<COMException>(() => NativeResult.ThrowOnComError((ComResult)(-1)));
			// NativeException.Create reads the last P/Invoke error, so the code is set just before
			// the call.
			Marshal.SetLastPInvokeError(5);
			Assert.Equal("Access is refused.", NativeException.Create().Message);
		}
	}
}
