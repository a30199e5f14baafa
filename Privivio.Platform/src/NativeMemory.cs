/*
 * Allocates a block of unmanaged memory and releases it again with the matching free call in
 * Dispose. The block is either an empty buffer or a copy of a String or SecureString, taken from
 * the global heap, the COM task allocator or as a BSTR. The private constructors record the kind
 * in _type so Dispose can choose that call, and each adds memory pressure that Dispose removes by
 * the same amount. Between construction and Dispose, the read, write, copy and structure methods
 * address the block through the pointer plus a byte offset.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Privivio.Platform
{
	/// <summary>
	/// Represents a block of allocated memory.
	/// </summary>
	/// <remarks>
	/// A block of allocated memory will be released after a call to <see cref="Dispose"/> method.
	/// </remarks>
	public sealed class NativeMemory : DisposableBase
	{
		#region Types

		/// <summary>
		/// Records which allocator and which content produced the block; Dispose switches on it to
		/// pick the free function, so every new member needs a case there too.
		/// </summary>
		private enum NativeMemoryType
		{
			GlobalBuffer,
			GlobalStringAnsi,
			GlobalStringUnicode,
			GlobalSecureStringAnsi,
			GlobalSecureStringUnicode,
			ComBuffer,
			ComStringAnsi,
			ComStringUnicode,
			ComStringBSTR,
			ComSecureStringAnsi,
			ComSecureStringUnicode,
			ComSecureStringBSTR,
		}

		#endregion

		#region Fields

		/// <summary>
		/// Byte size reported to the garbage collector and used by the parameterless string
		/// readers; for strings it counts no terminating null.
		/// </summary>
		private readonly Int32 _size;
		private readonly NativeMemoryType _type;
		/// <summary>
		/// Stays IntPtr.Zero if no allocation happened, and Dispose skips freeing in that case.
		/// </summary>
		private IntPtr _pointer;

		#endregion

		#region Constructors

		private NativeMemory(NativeMemoryType type, Int32 size)
		{
			// Running the allocation and the field assignments inside a prepared finally block
			// keeps an asynchronous abort from landing between them and leaking the block.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				switch (type)
				{
					case NativeMemoryType.GlobalBuffer:
						// Size is in bytes, and the block is not zeroed.
						_pointer = Marshal.AllocHGlobal(size);
						break;
					case NativeMemoryType.ComBuffer:
						_pointer = Marshal.AllocCoTaskMem(size);
						break;
					default:
						// Only the two buffer kinds are valid here; the public constructors never
						// pass any other kind.
						throw new System.ArgumentOutOfRangeException("type");
				}
				_size = size;
				_type = type;
				// One byte is added because GC.AddMemoryPressure rejects zero, so a zero-size
				// block does not throw; Dispose removes the same size + 1.
				GC.AddMemoryPressure(_size + 1);
			}
		}

		private NativeMemory(NativeMemoryType type, String value)
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				switch (type)
				{
					case NativeMemoryType.GlobalStringAnsi:
						_pointer = Marshal.StringToHGlobalAnsi(value);
						// ANSI counts one byte per character, so "abc" gives a size of 3, while
						// the Unicode and BSTR cases give 6.
						_size = value.Length;
						break;
					case NativeMemoryType.GlobalStringUnicode:
						_pointer = Marshal.StringToHGlobalUni(value);
						_size = value.Length * 2;
						break;
					case NativeMemoryType.ComStringAnsi:
						_pointer = Marshal.StringToCoTaskMemAnsi(value);
						_size = value.Length;
						break;
					case NativeMemoryType.ComStringUnicode:
						_pointer = Marshal.StringToCoTaskMemUni(value);
						_size = value.Length * 2;
						break;
					case NativeMemoryType.ComStringBSTR:
						_pointer = Marshal.StringToBSTR(value);
						_size = value.Length * 2;
						break;
					default:
						throw new System.ArgumentOutOfRangeException("type");
				}
				_type = type;
				GC.AddMemoryPressure(_size + 1);
			}
		}

		/// <summary>
		/// Follows the same pattern as the String constructor, but the Marshal calls decrypt the
		/// SecureString into unmanaged memory, and Dispose zeroes that memory before freeing it.
		/// </summary>
		private NativeMemory(NativeMemoryType type, SecureString value)
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				switch (type)
				{
					case NativeMemoryType.GlobalSecureStringAnsi:
						_pointer = Marshal.SecureStringToGlobalAllocAnsi(value);
						_size = value.Length;
						break;
					case NativeMemoryType.GlobalSecureStringUnicode:
						_pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
						_size = value.Length * 2;
						break;
					case NativeMemoryType.ComSecureStringAnsi:
						_pointer = Marshal.SecureStringToCoTaskMemAnsi(value);
						_size = value.Length;
						break;
					case NativeMemoryType.ComSecureStringUnicode:
						_pointer = Marshal.SecureStringToCoTaskMemUnicode(value);
						_size = value.Length * 2;
						break;
					case NativeMemoryType.ComSecureStringBSTR:
						_pointer = Marshal.SecureStringToBSTR(value);
						_size = value.Length * 2;
						break;
					default:
						throw new System.ArgumentOutOfRangeException("type");
				}
				_type = type;
				GC.AddMemoryPressure(_size + 1);
			}
		}

		/// <summary>
		/// isCom picks the COM task allocator instead of the global heap.
		/// </summary>
		public NativeMemory(Int32 size, Boolean isCom)
			: this(isCom ? NativeMemoryType.ComBuffer : NativeMemoryType.GlobalBuffer, size) { }

		public NativeMemory(Int32 size)
			: this(NativeMemoryType.GlobalBuffer, size) { }

		/// <summary>
		/// A plain String becomes a null-terminated UTF-16 copy on the global heap.
		/// </summary>
		public NativeMemory(String value)
			: this(NativeMemoryType.GlobalStringUnicode, value) { }

		public NativeMemory(SecureString value)
			: this(NativeMemoryType.GlobalSecureStringUnicode, value) { }

		#endregion

		#region Static Methods

		/// <summary>
		/// The From factories choose the heap and encoding by name, and each overload picks plain
		/// or secure string handling.
		/// </summary>
		public static NativeMemory FromGlobalStringAnsi(String value) { return new NativeMemory(NativeMemoryType.GlobalStringAnsi, value); }

		public static NativeMemory FromGlobalStringAnsi(SecureString value) { return new NativeMemory(NativeMemoryType.GlobalSecureStringAnsi, value); }

		public static NativeMemory FromGlobalStringUnicode(String value) { return new NativeMemory(NativeMemoryType.GlobalStringUnicode, value); }

		public static NativeMemory FromGlobalStringUnicode(SecureString value) { return new NativeMemory(NativeMemoryType.GlobalSecureStringUnicode, value); }

		public static NativeMemory FromComStringAnsi(String value) { return new NativeMemory(NativeMemoryType.ComStringAnsi, value); }

		public static NativeMemory FromComStringAnsi(SecureString value) { return new NativeMemory(NativeMemoryType.ComSecureStringAnsi, value); }

		public static NativeMemory FromComStringUnicode(String value) { return new NativeMemory(NativeMemoryType.ComStringUnicode, value); }

		public static NativeMemory FromComStringUnicode(SecureString value) { return new NativeMemory(NativeMemoryType.ComSecureStringUnicode, value); }

		public static NativeMemory FromBSTR(String value) { return new NativeMemory(NativeMemoryType.ComStringBSTR, value); }

		public static NativeMemory FromBSTR(SecureString value) { return new NativeMemory(NativeMemoryType.ComSecureStringBSTR, value); }

		#endregion

		#region Methods

		/// <summary>
		/// Offset is in bytes and size is in characters. The pointer is widened to Int64 before the
		/// addition so the sum also holds on 64-bit processes. The caller keeps the read within the
		/// block.
		/// </summary>
		public String ToAnsiString(Int32 offset, Int32 size)
		{
			return Marshal.PtrToStringAnsi(new IntPtr((Int64)_pointer + offset), size);
		}

		public String ToUnicodeString(Int32 offset, Int32 size)
		{
			return Marshal.PtrToStringUni(new IntPtr((Int64)_pointer + offset), size);
		}

		/// <summary>
		/// Without a size, the read stops at the first null character.
		/// </summary>
		public String ToAnsiString(Int32 offset)
		{
			return Marshal.PtrToStringAnsi(new IntPtr((Int64)_pointer + offset));
		}

		public String ToUnicodeString(Int32 offset)
		{
			return Marshal.PtrToStringUni(new IntPtr((Int64)_pointer + offset));
		}

		public String ToAnsiString()
		{
			return Marshal.PtrToStringAnsi(_pointer, _size);
		}

		public String ToUnicodeString()
		{
			// _size is in bytes, so halving it gives characters: a 6-byte block yields 3
			// characters.
			return Marshal.PtrToStringUni(_pointer, _size / 2);
		}

		/// <summary>
		/// Returns a marshalled copy of the structure at the byte offset; later changes to the
		/// memory do not affect the returned object.
		/// </summary>
		public Object ToStructure(Type type, Int32 offset)
		{
			return Marshal.PtrToStructure(new IntPtr((Int64)_pointer + offset), type);
		}

		public T ToStructure<T>(Int32 offset)
		{
			return (T)Marshal.PtrToStructure(new IntPtr((Int64)_pointer + offset), typeof(T));
		}

		public Object ToStructure(Type type)
		{
			return Marshal.PtrToStructure(_pointer, type);
		}

		public T ToStructure<T>()
		{
			return (T)Marshal.PtrToStructure(_pointer, typeof(T));
		}

		/// <summary>
		/// deleteOld is passed to Marshal.StructureToPtr, which then frees what the fields of the
		/// structure already at that place point to before overwriting it; pass false on memory
		/// that holds no structure yet.
		/// </summary>
		public void FromStructure(Object value, Boolean deleteOld, Int32 offset)
		{
			Marshal.StructureToPtr(value, new IntPtr((Int64)_pointer + offset), deleteOld);
		}

		public void FromStructure<T>(T value, Boolean deleteOld, Int32 offset)
		{
			Marshal.StructureToPtr(value, new IntPtr((Int64)_pointer + offset), deleteOld);
		}

		public void FromStructure(Object value, Boolean deleteOld)
		{
			Marshal.StructureToPtr(value, _pointer, deleteOld);
		}

		public void FromStructure<T>(T value, Boolean deleteOld)
		{
			Marshal.StructureToPtr(value, _pointer, deleteOld);
		}

		/// <summary>
		/// Frees the memory that the fields of a T at the start of the block point to; the block
		/// itself stays allocated until Dispose.
		/// </summary>
		public void DestroyStructure<T>()
		{
			Marshal.DestroyStructure(_pointer, typeof(T));
		}

		/// <summary>
		/// Offsets are in bytes from the start of the block and are not checked against Size.
		/// </summary>
		public Byte ReadByte(Int32 offset)
		{
			return Marshal.ReadByte(_pointer, offset);
		}

		public Int16 ReadInt16(Int32 offset)
		{
			return Marshal.ReadInt16(_pointer, offset);
		}

		public Int32 ReadInt32(Int32 offset)
		{
			return Marshal.ReadInt32(_pointer, offset);
		}

		public Int64 ReadInt64(Int32 offset)
		{
			return Marshal.ReadInt64(_pointer, offset);
		}

		public IntPtr ReadIntPtr(Int32 offset)
		{
			return Marshal.ReadIntPtr(_pointer, offset);
		}

		public void WriteByte(Int32 offset, Byte value)
		{
			Marshal.WriteByte(_pointer, offset, value);
		}

		public void WriteInt16(Int32 offset, Int16 value)
		{
			Marshal.WriteInt16(_pointer, offset, value);
		}

		public void WriteInt32(Int32 offset, Int32 value)
		{
			Marshal.WriteInt32(_pointer, offset, value);
		}

		public void WriteInt64(Int32 offset, Int64 value)
		{
			Marshal.WriteInt64(_pointer, offset, value);
		}

		public void WriteIntPtr(Int32 offset, IntPtr value)
		{
			Marshal.WriteIntPtr(_pointer, offset, value);
		}

		/// <summary>
		/// Copies length elements from source, starting at startIndex, to the start of the block.
		/// The byte count is length times the element size, so 4 Int32 values fill 16 bytes.
		/// </summary>
		public void CopyFrom(Byte[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(Char[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(Double[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(Single[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(Int32[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(Int16[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(Int64[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		public void CopyFrom(IntPtr[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>
		/// Copies length elements from the start of the block into destination, starting at
		/// startIndex.
		/// </summary>
		public void CopyTo(Byte[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(Char[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(Double[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(Single[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(Int32[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(Int16[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(Int64[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		public void CopyTo(IntPtr[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The raw address stays valid only until Dispose.
		/// </summary>
		public IntPtr Pointer { get { return _pointer; } }

		public Int32 Size { get { return _size; } }

		#endregion

		#region Methods

		protected override void Dispose(bool disposing)
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// A zero pointer means nothing was allocated, so neither the free call nor the
				// pressure removal runs.
				if (_pointer != IntPtr.Zero)
				{
					switch (_type)
					{
						case NativeMemoryType.GlobalBuffer:
							Marshal.FreeHGlobal(_pointer);
							break;
						case NativeMemoryType.GlobalStringAnsi:
							Marshal.FreeHGlobal(_pointer);
							break;
						case NativeMemoryType.GlobalStringUnicode:
							Marshal.FreeHGlobal(_pointer);
							break;
						case NativeMemoryType.GlobalSecureStringAnsi:
							// Secure-string kinds are zeroed before freeing so the decrypted text
							// does not remain in released memory.
							Marshal.ZeroFreeGlobalAllocAnsi(_pointer);
							break;
						case NativeMemoryType.GlobalSecureStringUnicode:
							Marshal.ZeroFreeGlobalAllocUnicode(_pointer);
							break;
						case NativeMemoryType.ComBuffer:
							Marshal.FreeCoTaskMem(_pointer);
							break;
						case NativeMemoryType.ComStringAnsi:
							Marshal.FreeCoTaskMem(_pointer);
							break;
						case NativeMemoryType.ComStringUnicode:
							Marshal.FreeCoTaskMem(_pointer);
							break;
						case NativeMemoryType.ComStringBSTR:
							Marshal.FreeBSTR(_pointer);
							break;
						case NativeMemoryType.ComSecureStringAnsi:
							Marshal.ZeroFreeCoTaskMemAnsi(_pointer);
							break;
						case NativeMemoryType.ComSecureStringUnicode:
							Marshal.ZeroFreeCoTaskMemUnicode(_pointer);
							break;
						case NativeMemoryType.ComSecureStringBSTR:
							Marshal.ZeroFreeBSTR(_pointer);
							break;
					}
					// Removes exactly the amount the constructor added.
					GC.RemoveMemoryPressure(_size + 1);
				}
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
