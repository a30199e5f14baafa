/*
 * Turns one raw search result into an immutable entry, decoding its null-ended name, its three
 * file times and its size once, in the constructor.
 */
using System;
using System.IO;

namespace Privivio.IO
{
	/// <summary>
	/// A file or directory found by <see cref="FileSystem.FindFiles(string)"/>.
	/// </summary>
	public sealed class FileEntry
	{
		private readonly string _name;
		private readonly FileAttributes _attributes;
		private readonly DateTime _creationTime;
		private readonly DateTime _lastAccessTime;
		private readonly DateTime _lastWriteTime;
		private readonly Int64 _size;

		internal FileEntry(FileEntryData data)
		{
			// Keeps only the characters before the first null of the fixed 260-character array.
			_name = new String(data.Name, 0, Array.IndexOf<char>(data.Name, '\0'));
			_attributes = data.Attributes;
			// Each time is a FILETIME split into halves: the high half is shifted left 32 and the
			// low half is added, and FromFileTime returns local time.
			_creationTime = DateTime.FromFileTime(((Int64)data.CreationTimeHigh << 32) + (Int64)data.CreationTimeLow);
			_lastAccessTime = DateTime.FromFileTime(((Int64)data.LastAccessTimeHigh << 32) + (Int64)data.LastAccessTimeLow);
			_lastWriteTime = DateTime.FromFileTime(((Int64)data.LastWriteTimeHigh << 32) + (Int64)data.LastWriteTimeLow);
			// Both halves are unsigned, so no sign carries: SizeHigh 1 and SizeLow 5 give
			// 4294967301.
			_size = ((Int64)data.SizeHigh << 32) + data.SizeLow;
		}

		public string Name { get { return _name; } }

		public FileAttributes Attributes { get { return _attributes; } }

		public DateTime CreationTime { get { return _creationTime; } }

		public DateTime LastAccessTime { get { return _lastAccessTime; } }

		public DateTime LastWriteTime { get { return _lastWriteTime; } }

		public Int64 Size { get { return _size; } }
	}
}
