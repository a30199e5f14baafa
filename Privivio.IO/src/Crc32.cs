using System;

namespace Privivio.IO
{
	/// <summary>
	/// The CRC-32 of zip (reflected polynomial 0xEDB88320), kept as a running value.
	/// </summary>
	[CLSCompliant(false)]
	public sealed class Crc32
	{
		private static readonly UInt32[] _table = CreateTable();

		private UInt32 _register = 0xFFFFFFFF;

		private static UInt32[] CreateTable()
		{
			UInt32[] table = new UInt32[256];
			for (UInt32 i = 0; i < 256; i++)
			{
				UInt32 value = i;
				for (Int32 bit = 0; bit < 8; bit++)
				{
					value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
				}
				table[i] = value;
			}
			return table;
		}

		/// <summary>Adds count bytes of the buffer, from offset on, to the running value.</summary>
		public void ComputeHash2(Byte[] buffer, Int32 offset, Int32 count)
		{
			for (Int32 i = offset; i < offset + count; i++)
			{
				_register = _table[(_register ^ buffer[i]) & 0xFF] ^ (_register >> 8);
			}
		}

		/// <summary>Gets the CRC-32 of all bytes added so far.</summary>
		public UInt32 Value { get { return ~_register; } }
	}
}
