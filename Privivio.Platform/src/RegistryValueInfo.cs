/*
 * Holds a registry value's name, type and raw bytes. It is built from raw data, strings or
 * integers and read back with typed getters that check the type and length before decoding.
 * Strings are stored as UTF-16 and integers as little-endian bytes.
 */
using System;
using System.Text;

namespace Privivio.Platform
{
	/// <summary>
	/// Provides information about a registry value.
	/// </summary>
	public sealed class RegistryValueInfo
	{
		#region Fields
		
		private readonly String _name;
		private readonly Byte[] _data;
		private readonly RegistryValueType _type;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Copies only the segment's bytes; a segment with no array leaves the data null.
		/// </summary>
		public RegistryValueInfo(String name, ArraySegment<Byte> data, RegistryValueType type)
		{
			_name = name;
			_type = type;
			if (data.Array != null)
			{
				_data = new Byte[data.Count];
				Array.Copy(data.Array, data.Offset, _data, 0, data.Count);
			}
		}
		
		/// <summary>
		/// The input is copied, so later changes to the caller's array do not reach this object.
		/// </summary>
		public RegistryValueInfo(String name, Byte[] data, RegistryValueType type)
		{
			_name = name;
			_type = type;
			if (data != null)
			{
				_data = new Byte[data.Length];
				data.CopyTo(_data, 0);
			}
		}
		
		/// <summary>
		/// The bytes carry no terminating null: "ab" becomes 4 bytes.
		/// </summary>
		public RegistryValueInfo(String name, String value, RegistryValueType type)
		{
			if (type != RegistryValueType.String && type != RegistryValueType.ExpandString)
			{
				throw new ArgumentException("type");
			}
			_name = name;
			_type = type;
			_data = Encoding.Unicode.GetBytes(value);
		}

		public RegistryValueInfo(String name, String[] value)
		{
			_name = name;
			_type = RegistryValueType.MultiString;
			_data = MultiString.GetBytes(value, Encoding.Unicode);
		}

		public RegistryValueInfo(String name, Int32 value)
		{
			_name = name;
			_type = RegistryValueType.Int32LE;
			// Stored little-endian, so 0x12345678 becomes the bytes 78 56 34 12.
			_data = new Byte[]
			{
				(Byte)((UInt32)value & 0xFF),
				(Byte)(((UInt32)value >> 8) & 0xFF),
				(Byte)(((UInt32)value >> 16) & 0xFF),
				(Byte)(((UInt32)value >> 24) & 0xFF),
			};
		}

		public RegistryValueInfo(String name, Int64 value)
		{
			_name = name;
			_type = RegistryValueType.Int64LE;
			_data = new Byte[]
			{
				(Byte)((UInt64)value & 0xFFUL),
				(Byte)(((UInt64)value >> 8) & 0xFFUL),
				(Byte)(((UInt64)value >> 16) & 0xFFUL),
				(Byte)(((UInt64)value >> 24) & 0xFFUL),
				(Byte)(((UInt64)value >> 32) & 0xFFUL),
				(Byte)(((UInt64)value >> 40) & 0xFFUL),
				(Byte)(((UInt64)value >> 48) & 0xFFUL),
				(Byte)(((UInt64)value >> 56) & 0xFFUL),
			};
		}
		
		#endregion

		#region Methods
		
		public String GetString()
		{
			// A value built with null data throws here rather than returning an empty result.
			if (_data == null)
			{
				throw new InvalidOperationException("Data is null.");
			}
			if (_type != RegistryValueType.String && _type != RegistryValueType.ExpandString)
			{
				throw new InvalidCastException("Cannot convert from String or ExpandString.");
			}
			return Encoding.Unicode.GetString(_data);
		}

		public String[] GetMultiString()
		{
			if (_data == null)
			{
				throw new InvalidOperationException("Data is null.");
			}
			if (_type != RegistryValueType.MultiString)
			{
				throw new InvalidCastException("Cannot convert from MultiString.");
			}
			return MultiString.GetStrings(new ArraySegment<Byte>(_data), Encoding.Unicode);
		}
		
		public Int32 GetInt32()
		{
			if (_data == null)
			{
				throw new InvalidOperationException("Data is null.");
			}
			if (_type != RegistryValueType.Int32LE && _type != RegistryValueType.Int32BE)
			{
				throw new InvalidCastException("Cannot convert from Int32LE or Int32BE.");
			}
			if (_data.Length != 4)
			{
				throw new InvalidCastException("Invalid data length.");
			}
			// Little-endian: 78 56 34 12 gives 0x12345678. A top byte of 0x80 or more overflows
			// into the sign bit, so negative values round-trip.
			if (_type == RegistryValueType.Int32LE)
			{
				return _data[0] + (_data[1] << 8) + (_data[2] << 16) + (_data[3] << 24);
			}
			// BigEndian
			if (_type == RegistryValueType.Int32BE)
			{
				// Big-endian reads the same bytes in reverse order: 12 34 56 78 gives 0x12345678.
				return (_data[0] << 24) + (_data[1] << 16) + (_data[2] << 8) + _data[3];
			}
			return 0;
		}
		
		public Int64 GetInt64()
		{
			if (_data == null)
			{
				throw new InvalidOperationException("Data is null.");
			}
			// Only the little-endian 64-bit type is accepted; the 8 bytes are combined with byte 0
			// as the lowest.
			if (_type != RegistryValueType.Int64LE)
			{
				throw new InvalidCastException("Cannot convert from Int64LE.");
			}
			if (_data.Length != 8)
			{
				throw new InvalidCastException("Invalid data length.");
			}
			return _data[0] + ((Int64)_data[1] << 8) + ((Int64)_data[2] << 16) + ((Int64)_data[3] << 24) + ((Int64)_data[4] << 32) + ((Int64)_data[5] << 40) + ((Int64)_data[6] << 48) + ((Int64)_data[7] << 56);
		}

		#endregion

		#region Properties

		public String Name { get { return _name; } }

		/// <summary>
		/// Returns the stored array itself, not a copy, so changes made through it change this
		/// value.
		/// </summary>
		public Byte[] Data { get { return _data; } }

		public RegistryValueType Type { get { return _type; } }
		
		#endregion
	}
}
