using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Privivio
{
	/// <summary>
	/// Specifies an object that references a region of native (unmanaged) memory, originally allocated
	/// on a global system heap or as a COM allocated memory with optional custom deallocation code.
	/// </summary>
	public sealed class NativeMemory : DisposableBase
	{
		/// <summary>
		/// Address of the unmanaged block, or zero if allocation never completed. Dispose frees it
		/// only when it is non-zero.
		/// </summary>
		private IntPtr _pointer;
		/// <summary>
		/// The byte count recorded at creation, not necessarily the allocated size. For string
		/// copies it excludes the terminating null: ANSI copies record one byte per character, and
		/// Unicode copies record two bytes per character.
		/// </summary>
		private Int32 _size;

		/// <summary>
		/// Records which allocator produced the pointer, and Dispose chooses the matching release
		/// call from it. Global memory, task memory and BSTRs must each be freed by their own
		/// routine.
		/// </summary>
		private NativeMemoryType _type;

		/// <summary>
		/// Each member pairs one allocation call in a constructor with one release call in Dispose.
		/// A new member needs both a constructor case and a Dispose case, or its memory is never
		/// released.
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



		#region Construction

		/// <summary>Initializes a new instance of the <see cref="Privivio.NativeMemory"/> class.</summary>
		/// <param name="type"><see cref="Privivio.NativeMemory.NativeMemoryType"/> of the allocated memory.</param>
		/// <param name="size">The required number of bytes in unmanaged memory.</param>
		private NativeMemory(NativeMemoryType type, Int32 size)
		{
			// The allocation runs inside an empty try with a finally so that a thread abort cannot
			// land between getting the pointer and storing it in the field. A pointer that was
			// obtained but not stored would never be freed.
			RuntimeHelpers.PrepareConstrainedRegions();
			try {}
			finally
			{
				switch (type)
				{
					case NativeMemoryType.GlobalBuffer:
						_pointer = Marshal.AllocHGlobal(size);
						break;
					case NativeMemoryType.ComBuffer:
						_pointer = Marshal.AllocCoTaskMem(size);
						break;
					default:
						// Only the two buffer kinds are valid for this constructor. String kinds
						// reach the constructors that take a value.
						throw new ArgumentOutOfRangeException("type");
				}
				_size = size;
				_type = type;
				// One byte is added because the garbage collector rejects a pressure amount of
				// zero, and a zero-byte buffer would otherwise throw here. Dispose removes exactly
				// the same amount, _size + 1.
				GC.AddMemoryPressure(_size + 1);
			}
		}

		/// <summary>Initializes a new instance of the <see cref="Privivio.NativeMemory"/> class.</summary>
		/// <param name="type"><see cref="Privivio.NativeMemory.NativeMemoryType"/> of the allocated memory.</param>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		private NativeMemory(NativeMemoryType type, String value)
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally
			{
				switch (type)
				{
					case NativeMemoryType.GlobalStringAnsi:
						_pointer = Marshal.StringToHGlobalAnsi(value);
						// For the ANSI copy the recorded size is the character count. For a
						// 5-character string this gives _size 5, even though the terminating null
						// also occupies memory.
						_size = value.Length;
						break;
					case NativeMemoryType.GlobalStringUnicode:
						_pointer = Marshal.StringToHGlobalUni(value);
						// Unicode characters take two bytes each, so a 5-character string records
						// 10 bytes. ToUnicodeString divides by the same factor to get back 5
						// characters.
						_size = value.Length * sizeof(Char);
						break;
					case NativeMemoryType.ComStringAnsi:
						_pointer = Marshal.StringToCoTaskMemAnsi(value);
						_size = value.Length;
						break;
					case NativeMemoryType.ComStringUnicode:
						_pointer = Marshal.StringToCoTaskMemUni(value);
						_size = value.Length * sizeof(Char);
						break;
					case NativeMemoryType.ComStringBSTR:
						// BSTR memory comes from the system string allocator and must be released
						// with FreeBSTR. That is why it has its own kind, separate from the other
						// task-memory strings.
						_pointer = Marshal.StringToBSTR(value);
						_size = value.Length * sizeof(Char);
						break;
					default:
						throw new ArgumentOutOfRangeException("type");
				}
				_type = type;
				// The same extra byte as in the buffer constructor keeps an empty string's
				// pressure above zero, so it matches the removal in Dispose.
				GC.AddMemoryPressure(_size + 1);
			}
		}

		/// <summary>Initializes a new instance of the <see cref="Privivio.NativeMemory"/> class.</summary>
		/// <param name="type"><see cref="Privivio.NativeMemory.NativeMemoryType"/> of the allocated memory.</param>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		private NativeMemory(NativeMemoryType type, SecureString value)
		{
			// This constructor uses the same constrained pattern as the others. The decrypted copy
			// is unmanaged plaintext, so losing its pointer would leave readable secret text in
			// memory.
			RuntimeHelpers.PrepareConstrainedRegions();
			try { }
			finally
			{
				switch (type)
				{
					case NativeMemoryType.GlobalSecureStringAnsi:
						// The secure string is copied out in plain form. Its kind makes Dispose
						// zero the memory before freeing it.
						_pointer = Marshal.SecureStringToGlobalAllocAnsi(value);
						_size = value.Length;
						break;
					case NativeMemoryType.GlobalSecureStringUnicode:
						_pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
						_size = value.Length * sizeof(Char);
						break;
					case NativeMemoryType.ComSecureStringAnsi:
						_pointer = Marshal.SecureStringToCoTaskMemAnsi(value);
						_size = value.Length;
						break;
					case NativeMemoryType.ComSecureStringUnicode:
						_pointer = Marshal.SecureStringToCoTaskMemUnicode(value);
						_size = value.Length * sizeof(Char);
						break;
					case NativeMemoryType.ComSecureStringBSTR:
						_pointer = Marshal.SecureStringToBSTR(value);
						_size = value.Length * sizeof(Char);
						break;
					default:
						throw new ArgumentOutOfRangeException("type");
				}
				_type = type;
				// Pressure is recorded with the same extra byte, so the amount added equals the
				// amount Dispose removes.
				GC.AddMemoryPressure(_size + 1);
			}
		}

		/// <summary>
		/// Allocates a block of unmanaged memory of size <paramref name="size"/> using the system's global memory allocator
		/// or a COM global memory allocator (depending on the the <paramref name="isCom"/> value), without assigning
		/// any of the bytes within this block.
		/// </summary>
		/// <param name="size">The required number of bytes in unmanaged memory.</param>
		/// <param name="isCom">If true the COM global memory allocator will be used instead of the generic allocator.</param>
		public NativeMemory(Int32 size, Boolean isCom) : this(isCom ? NativeMemoryType.ComBuffer : NativeMemoryType.GlobalBuffer, size)
		{}

		/// <summary>
		/// Allocates a block of unmanaged memory of size <paramref name="size"/>> using the system's global memory allocator,
		/// without assigning any of the bytes within this block.
		/// </summary>
		/// <param name="size">The required number of bytes in unmanaged memory.</param>
		public NativeMemory(Int32 size) : this(NativeMemoryType.GlobalBuffer, size)
		{}

		/// <summary>
		/// Allocates a block of unmanaged memory using the system's global memory allocator and
		/// copies the managed string into it.
		/// </summary>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		public NativeMemory(String value) : this(NativeMemoryType.GlobalStringUnicode, value)
		{}

		/// <summary>
		/// Allocates a block of unmanaged memory using the system's global memory allocator and
		/// copies the <see cref="System.Security.SecureString"/> into it.
		/// </summary>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		public NativeMemory(SecureString value) : this(NativeMemoryType.GlobalSecureStringUnicode, value)
		{}
		
		/// <summary>
		/// Allocates a block of unmanaged memory using the system's global memory allocator and
		/// copies the managed string into it.
		/// </summary>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		public static NativeMemory FromGlobalStringAnsi(String value)
		{
			return new NativeMemory(NativeMemoryType.GlobalStringAnsi, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using the system's global memory allocator and
		/// copies the <see cref="System.Security.SecureString"/> into it.
		/// </summary>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		public static NativeMemory FromGlobalStringAnsi(SecureString value)
		{
			return new NativeMemory(NativeMemoryType.GlobalSecureStringAnsi, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using the system's global memory allocator and
		/// copies the managed string into it.
		/// </summary>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		public static NativeMemory FromGlobalStringUnicode(String value)
		{
			return new NativeMemory(NativeMemoryType.GlobalStringUnicode, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using the system's global memory allocator and
		/// copies the <see cref="System.Security.SecureString"/> into it.
		/// </summary>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		public static NativeMemory FromGlobalStringUnicode(SecureString value)
		{
			return new NativeMemory(NativeMemoryType.GlobalSecureStringUnicode, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using a COM global memory allocator and
		/// copies the managed string into it.
		/// </summary>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		public static NativeMemory FromComStringAnsi(String value)
		{
			return new NativeMemory(NativeMemoryType.ComStringAnsi, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using a COM global memory allocator and
		/// copies the <see cref="System.Security.SecureString"/> into it.
		/// </summary>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		public static NativeMemory FromComStringAnsi(SecureString value)
		{
			return new NativeMemory(NativeMemoryType.ComSecureStringAnsi, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using a COM global memory allocator and
		/// copies the managed string into it.
		/// </summary>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		public static NativeMemory FromComStringUnicode(String value)
		{
			return new NativeMemory(NativeMemoryType.ComStringUnicode, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using a COM global memory allocator and
		/// copies the <see cref="System.Security.SecureString"/> into it.
		/// </summary>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		public static NativeMemory FromComStringUnicode(SecureString value)
		{
			return new NativeMemory(NativeMemoryType.ComSecureStringUnicode, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using a COM string allocator (BSTR) and
		/// copies the managed string into it.
		/// </summary>
		/// <param name="value">The managed string to be packed as unmanaged string.</param>
		public static NativeMemory FromBSTR(String value)
		{
			return new NativeMemory(NativeMemoryType.ComStringBSTR, value);
		}

		/// <summary>
		/// Allocates a block of unmanaged memory using a COM string allocator (BSTR) and
		/// copies the <see cref="System.Security.SecureString"/> into it.
		/// </summary>
		/// <param name="value">The <see cref="System.Security.SecureString"/> to be packed as unmanaged string.</param>
		public static NativeMemory FromBSTR(SecureString value)
		{
			return new NativeMemory(NativeMemoryType.ComSecureStringBSTR, value);
		}

		#endregion

		#region General Members

		/// <summary>Copies the unmanaged ANSI characters in this block of memory to a managed string.</summary>
		/// <returns></returns>
		public String ToAnsiString()
		{
			// The recorded size is used as the character count, so the conversion stops at _size
			// characters rather than at the first null. It matches only blocks whose size was
			// recorded in ANSI characters.
			return Marshal.PtrToStringAnsi(_pointer, _size);
		}

		/// <summary>Copies the unmanaged UNICODE characters in this block of memory to a managed String.</summary>
		/// <returns></returns>
		public String ToUnicodeString()
		{
			// The size is stored in bytes, so it is halved to get characters. For a 10-byte block
			// this reads 5 characters.
			return Marshal.PtrToStringUni(_pointer, _size / sizeof(Char));
		}

		/// <summary>Marshals data from this block of memory to a newly allocated managed object of the specified type.</summary>
		/// <param name="type">Type of the structure to allocate.</param>
		/// <param name="offset">Byte position of the structure to read from within this block of memory.</param>
		/// <returns></returns>
		public Object ToStructure(Type type, Int32 offset)
		{
			// The offset is added to the address without checking it against Size. The caller must
			// keep offset plus the size of the structure within the block.
			return Marshal.PtrToStructure(new IntPtr(_pointer.ToInt64() + offset), type);
		}

		/// <summary>Marshals data from this block of memory to a newly allocated managed object of the specified type.</summary>
		/// <typeparam name="T">Type of the structure to allocate.</typeparam>
		/// <param name="offset">Byte position of the structure to read from within this block of memory.</param>
		/// <returns></returns>
		public T ToStructure<T>(Int32 offset)
		{
			return (T)Marshal.PtrToStructure(new IntPtr(_pointer.ToInt64() + offset), typeof(T));
		}

		/// <summary>Marshals data from this block of memory to a newly allocated managed object of the specified type.</summary>
		/// <param name="type">Type of the structure to allocate.</param>
		/// <returns></returns>
		public Object ToStructure(Type type)
		{
			return Marshal.PtrToStructure(_pointer, type);
		}

		/// <summary>Marshals data from this block of memory to a newly allocated managed object of the specified type.</summary>
		/// <typeparam name="T">Type of the structure to allocate.</typeparam>
		/// <returns></returns>
		public T ToStructure<T>()
		{
			return (T)Marshal.PtrToStructure(_pointer, typeof(T));
		}

		/// <summary>Marshals data from a managed object to this block of memory.</summary>
		/// <param name="value">Managed object containing the data to marshal.</param>
		/// <param name="deleteOld">True to delete the memory referenced by this block of memory before writing the new data.</param>
		/// <param name="offset">Byte position of the structure to write to within this block of memory.</param>
		public void FromStructure(Object value, Boolean deleteOld, Int32 offset)
		{
			// The target address is not bounds-checked. When deleteOld is true, the existing
			// contents at that address must already hold a valid structure of the same layout,
			// because their referenced memory is released first.
			Marshal.StructureToPtr(value, new IntPtr(_pointer.ToInt64() + offset), deleteOld);
		}

		/// <summary>Marshals data from a managed object to this block of memory.</summary>
		/// <param name="value">Managed object containing the data to marshal.</param>
		/// <param name="deleteOld">True to delete the memory referenced by this block of memory before writing the new data.</param>
		public void FromStructure(Object value, Boolean deleteOld)
		{
			Marshal.StructureToPtr(value, _pointer, deleteOld);
		}

		/// <summary>Reads an 8-bit unsigned integer from unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <returns></returns>
		public Byte ReadByte(Int32 offset)
		{
			// No bounds check is made against Size, so the caller keeps the offset inside the
			// block. The same rule applies to every read and write below.
			return Marshal.ReadByte(_pointer, offset);
		}

		/// <summary>Reads a 16-bit signed integer from unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <returns></returns>
		public Int16 ReadInt16(Int32 offset)
		{
			return Marshal.ReadInt16(_pointer, offset);
		}

		/// <summary>Reads a 32-bit signed integer from unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <returns></returns>
		public Int32 ReadInt32(Int32 offset)
		{
			return Marshal.ReadInt32(_pointer, offset);
		}

		/// <summary>Reads a 64-bit signed integer from unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <returns></returns>
		public Int64 ReadInt64(Int32 offset)
		{
			return Marshal.ReadInt64(_pointer, offset);
		}

		/// <summary>Reads a platform-specific signed number from unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <returns></returns>
		public IntPtr ReadIntPtr(Int32 offset)
		{
			return Marshal.ReadIntPtr(_pointer, offset);
		}

		/// <summary>Writes a 8-bit unsigned integer to unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <param name="value">Value to write.</param>
		public void WriteByte(Int32 offset, Byte value)
		{
			Marshal.WriteByte(_pointer, offset, value);
		}

		/// <summary>Writes a 16-bit signed integer to unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <param name="value">Value to write.</param>
		public void WriteInt16(Int32 offset, Int16 value)
		{
			Marshal.WriteInt16(_pointer, offset, value);
		}

		/// <summary>Writes a 32-bit signed integer to unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <param name="value">Value to write.</param>
		public void WriteInt32(Int32 offset, Int32 value)
		{
			Marshal.WriteInt32(_pointer, offset, value);
		}

		/// <summary>Writes a 64-bit signed integer to unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <param name="value">Value to write.</param>
		public void WriteInt64(Int32 offset, Int64 value)
		{
			Marshal.WriteInt64(_pointer, offset, value);
		}

		/// <summary>Writes a platform-specific signed integer to unmanaged memory at the specified offset.</summary>
		/// <param name="offset">Positional offset within the specified pointer.</param>
		/// <param name="value">Value to write.</param>
		public void WriteIntPtr(Int32 offset, IntPtr value)
		{
			Marshal.WriteIntPtr(_pointer, offset, value);
		}

		public void Copy(Byte[] array, Int32 offset, Int32 count)
		{
		}

		/// <summary>Copies data from a one-dimensional, managed 8-bit unsigned integer array to the pointer.</summary>
		/// <param name="source">The one-dimensional array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Byte[] source, Int32 startIndex, Int32 length)
		{
			// Copies into the start of the block without checking the length against Size. The
			// number of bytes written is the element count times the element size, so 4 Int32
			// values occupy 16 bytes.
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed 16-bit unsigned integer array array to the pointer.</summary>
		/// <param name="source">The one-dimensional array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Char[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed 64-bit floating-point number array to the pointer.</summary>
		/// <param name="source">The one-dimensional 64-bit floating-point number array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Double[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed 32-bit floating-point number array to the pointer.</summary>
		/// <param name="source">The one-dimensional 32-bit floating-point number array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Single[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed 32-bit integer array array to the pointer.</summary>
		/// <param name="source">The one-dimensional 32-bit integer array array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Int32[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed 16-bit integer array array to the pointer.</summary>
		/// <param name="source">The one-dimensional 16-bit integer array array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Int16[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed 64-bit integer array array to the pointer.</summary>
		/// <param name="source">The one-dimensional 64-bit integer array array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(Int64[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from a one-dimensional, managed platform-specific integer array array to the pointer.</summary>
		/// <param name="source">The one-dimensional platform-specific integer array array to copy from.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyFrom(IntPtr[] source, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(source, startIndex, _pointer, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed 8-bit unsigned integer array array.</summary>
		/// <param name="destination">The one-dimensional 8-bit unsigned integer array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Byte[] destination, Int32 startIndex, Int32 length)
		{
			// Always reads from the start of the block. The caller keeps the element count times
			// the element size within Size.
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed 16-bit unsigned integer array array.</summary>
		/// <param name="destination">The one-dimensional 16-bit unsigned integer array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Char[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed 64-bit floating-point number array array.</summary>
		/// <param name="destination">The one-dimensional 64-bit floating-point number array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Double[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed 32-bit floating-point number array array.</summary>
		/// <param name="destination">The one-dimensional 32-bit floating-point number array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Single[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to to a one-dimensional, managed 32-bit integer array array.</summary>
		/// <param name="destination">The one-dimensional 32-bit integer array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Int32[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed 16-bit integer array array.</summary>
		/// <param name="destination">The one-dimensional 16-bit integer array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Int16[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed 64-bit integer array array.</summary>
		/// <param name="destination">The one-dimensional 64-bit integer array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(Int64[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		/// <summary>Copies data from unmanaged memory to a one-dimensional, managed platform-specific integer array array.</summary>
		/// <param name="destination">The one-dimensional platform-specific integer array array to copy to.</param>
		/// <param name="startIndex">The zero-based index into the managed array where copying should begin.</param>
		/// <param name="length">The number of array elements to copy.</param>
		public void CopyTo(IntPtr[] destination, Int32 startIndex, Int32 length)
		{
			Marshal.Copy(_pointer, destination, startIndex, length);
		}

		#endregion

		#region Public Properties

		/// <summary>Gets the unmanaged pointer to this block of memory.</summary>
		public IntPtr Pointer
		{
			get
			{
				// The address remains valid only until Dispose and must not be freed by callers,
				// because this object releases it with the allocator recorded in _type.
				return _pointer;
			}
		}

		/// <summary>Gets the original size of the allocated memory.</summary>
		public Int32 Size
		{
			get
			{
				// This is the size recorded when the object was created. For strings it is the
				// byte count without the terminator, not the allocator's true block size.
				return _size;
			}
		}

		#endregion

		#region DisposableBase Member Overrides

		/// <summary>Releases resources associated with this object if it is not already disposed.</summary>
		/// <param name="disposing">Identifies whether or not this object is being disposed.</param>
		protected override void Dispose(Boolean disposing)
		{
			// Releasing runs in a constrained finally for the same reason as allocation: an abort
			// must not interrupt the release halfway, after the free but before the pressure is
			// removed.
			RuntimeHelpers.PrepareConstrainedRegions();
			try {}
			finally
			{
				// A zero pointer means nothing was allocated, so neither a free nor a pressure
				// removal takes place.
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
							// The secure-string kinds clear the plaintext before freeing it, so
							// the copied secret does not remain in released memory.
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
					// Removes exactly what the constructor added, _size + 1, so the collector's
					// pressure total stays balanced.
					GC.RemoveMemoryPressure(_size + 1);
				}
			}
			// The base disposal runs after the native release, including when no pointer was held.
			base.Dispose(disposing);
		}

		#endregion
	}
}
