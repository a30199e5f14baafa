/*
 * Tests the interop helpers. NativeMemory reads, writes and marshals numbers, structures and
 * strings in unmanaged buffers. NativeResult turns Win32 and COM codes into messages and
 * exceptions. DynamicInterop binds an exported C function to a delegate. Pair, LibC and Secret are
 * local fixtures for these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Privivio;
using Xunit;

namespace Privivio.Tests
{
	public class NativeTests
	{
		/// <summary>
		/// Sequential layout puts First at offset 0 and Second at offset 8, after four bytes of
		/// padding. This matches the writes to offsets 0 and 8 below.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct Pair
		{
			public int First;
			public long Second;
		}

		private sealed class LibC : DynamicInterop
		{
			/// <summary>
			/// Cdecl with ANSI marshalling matches a C function that takes a char pointer. The
			/// IntPtr result spans the platform word.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
			public delegate IntPtr StrLen(string text);

			public LibC(IntPtr module) : base(module) { }

			public StrLen Bind(string name)
			{
				return GetProcAddress<StrLen>(name);
			}
		}

		private static SecureString Secret(string text)
		{
			SecureString secret = new SecureString();
			foreach (char c in text)
			{
				secret.AppendChar(c);
			}
			return secret;
		}

		[Fact]
		public void NativeMemoryHoldsBuffersStringsAndStructures()
		{
			using (NativeMemory buffer = new NativeMemory(32, true))
			{
				// The byte checks assume little-endian order: 0x01020304 stores 0x04 at byte 0 and
				// 0x0102 in bytes 2-3.
				buffer.WriteInt32(0, 0x01020304);
				buffer.WriteInt64(8, -5);
				Assert.Equal(0x04, buffer.ReadByte(0));
				Assert.Equal(0x0102, buffer.ReadInt16(2));
				Assert.Equal(new Pair { First = 0x01020304, Second = -5 }, buffer.ToStructure<Pair>());

				// Pair takes 16 bytes, so writing it at offset 16 fills the rest of the 32-byte
				// buffer.
				buffer.FromStructure(new Pair { First = 7, Second = 8 }, false, 16);
				Assert.Equal(8L, ((Pair)buffer.ToStructure(typeof(Pair), 16)).Second);

				// Copies the shorts 2 and 3 to the buffer's start, over the low bytes of
				// 0x01020304. Reading one int back gives 0x00030002.
				buffer.CopyFrom(new short[] { 1, 2, 3 }, 1, 2);
				int[] ints = new int[1];
				buffer.CopyTo(ints, 0, 1);
				Assert.Equal(0x00030002, ints[0]);
				Assert.Equal(32, buffer.Size);
			}

			using (NativeMemory ansi = NativeMemory.FromComStringAnsi("abc"))
			using (NativeMemory unicode = new NativeMemory("жук"))
			using (NativeMemory bstr = NativeMemory.FromBSTR(Secret("key")))
			using (NativeMemory secure = NativeMemory.FromGlobalStringAnsi(Secret("pin")))
			{
				Assert.Equal("abc", ansi.ToAnsiString());
				// Sizes count no terminator: 3 bytes for the ANSI "abc" and 6 for three UTF-16
				// chars.
				Assert.Equal(3, ansi.Size);
				Assert.Equal("жук", unicode.ToUnicodeString());
				Assert.Equal(6, unicode.Size);
				Assert.Equal("key", bstr.ToUnicodeString());
				// A BSTR keeps its byte length in the four bytes before its pointer: 3 chars make
				// 6 bytes.
				Assert.Equal(6, Marshal.ReadInt32(bstr.Pointer, -4));
				Assert.Equal("pin", secure.ToAnsiString());
			}
		}

		[Fact]
		public void NativeResultNamesCodes()
		{
			Assert.Equal("The file does not exist.", NativeResult.GetMessage(2));
			// A code with no message comes back as decimal plus 8-digit hex, since 12345 is
			// 0x3039. The 317 text is returned as the test shows it.
			Assert.Equal("12345 (0x00003039)", NativeResult.GetMessage(12345));
			Assert.Equal("No message is known for code %1.", NativeResult.GetMessage(317));

			// Zero counts as success and does not throw.
			NativeResult.ThrowOnWin32Error(0);
			NativeResult.ThrowOnWin32Error(SystemResult.ERROR_SUCCESS);
			NativeException error = Assert.Throws<NativeException>(() => NativeResult.ThrowOnWin32Error(5));
			Assert.Equal(5, error.HResult);
			Assert.Equal("Access is refused.", error.Message);
			Assert.Equal(234, Assert.Throws<NativeException>(() => NativeResult.ThrowOnWin32Error(SystemResult.MoreDataAvailable)).HResult);

			// Create takes the last P/Invoke error, set here to 3, and uses its message.
			Marshal.SetLastPInvokeError(3);
			Assert.Equal("The path does not exist.", NativeException.Create().Message);
		}

		[Fact]
		public void ComResultsSucceedUnlessNegative()
		{
			// Any non-negative value succeeds, including 1. A value with the top bit set, such as
			// 0x80004005, fails.
			Assert.True(NativeResult.ComSucceeded((ComResult)1));
			Assert.False(NativeResult.ComFailed((ComResult)0));
			Assert.True(NativeResult.ComFailed((ComResult)unchecked((int)0x80004005)));
			NativeResult.ThrowOnComError((ComResult)1);

			// The COM failure is thrown as COMException, with the code as HResult and a localized
			// message.
			COMException error = Assert.Throws<COMException>(() => NativeResult.ThrowOnComError((ComResult)unchecked((int)0x80070057)));
			Assert.Equal(unchecked((int)0x80070057), error.HResult);
			Assert.Equal("An argument is not valid.", error.Message);
		}

		[Fact]
		public void DynamicInteropCallsAnExportedFunction()
		{
			// Loads the C library by file name and frees it in finally. strlen("hello") returns 5.
			IntPtr module = NativeLibrary.Load("libc.so.6");
			try
			{
				Assert.Equal((IntPtr)5, new LibC(module).Bind("strlen")("hello"));
			}
			finally
			{
				NativeLibrary.Free(module);
			}
		}
	}
}
