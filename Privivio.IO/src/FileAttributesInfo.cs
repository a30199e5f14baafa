/*
 * Turns a raw FileAttributesData record, whose 64-bit values arrive as separate high and low
 * 32-bit halves, into a read-only snapshot of a file's attribute flags, three timestamps and size.
 * Everything is computed once in the constructor. The Is properties only test single flags of the
 * stored attributes.
 */
using System;
using System.IO;

namespace Privivio.IO
{
    public sealed class FileAttributesInfo
    {
        private readonly FileAttributes _attributes;
        private readonly DateTime _creationTime;
        private readonly DateTime _lastAccessTime;
        private readonly DateTime _lastWriteTime;
        private readonly Int64 _size;

        internal FileAttributesInfo(FileAttributesData data)
        {
            _attributes = data.Attributes;
            // Each timestamp is rebuilt as (high << 32) + low, a FILETIME count of 100-nanosecond
            // ticks that FromFileTime converts to local time. Widening to Int64 before the shift
            // keeps the high half from being lost. For example, high 1 and low 0 give 4294967296
            // ticks. FromFileTime throws ArgumentOutOfRangeException on a negative or too-large
            // count.
            _creationTime = DateTime.FromFileTime(((Int64)data.CreationTimeHigh << 32) + (Int64)data.CreationTimeLow);
            _lastAccessTime = DateTime.FromFileTime(((Int64)data.LastAccessTimeHigh << 32) + (Int64)data.LastAccessTimeLow);
            _lastWriteTime = DateTime.FromFileTime(((Int64)data.LastWriteTimeHigh << 32) + (Int64)data.LastWriteTimeLow);
            // Joins the halves in the same way: high 2 and low 5 give 2 * 4294967296 + 5 =
            // 8589934597 bytes.
            _size = ((Int64)data.SizeHigh << 32) + data.SizeLow;
        }

        public FileAttributes Attributes { get { return _attributes; } }

        public DateTime CreationTime { get { return _creationTime; } }

        public DateTime LastAccessTime { get { return _lastAccessTime; } }

        public DateTime LastWriteTime { get { return _lastWriteTime; } }

        public Int64 Size { get { return _size; } }

        /// <summary>
        /// HasFlag is true whenever the given bit is set, whatever other bits are present, so
        /// several of these properties can be true at once.
        /// </summary>
        public Boolean IsReadOnly { get { return _attributes.HasFlag(FileAttributes.ReadOnly); } }

        public Boolean IsHidden { get { return _attributes.HasFlag(FileAttributes.Hidden); } }

        public Boolean IsSystem { get { return _attributes.HasFlag(FileAttributes.System); } }

        public Boolean IsDirectory { get { return _attributes.HasFlag(FileAttributes.Directory); } }

        public Boolean IsArchive { get { return _attributes.HasFlag(FileAttributes.Archive); } }

        public Boolean IsDevice { get { return _attributes.HasFlag(FileAttributes.Device); } }

        public Boolean IsNormal { get { return _attributes.HasFlag(FileAttributes.Normal); } }

        public Boolean IsTemporary { get { return _attributes.HasFlag(FileAttributes.Temporary); } }

        public Boolean IsSparse { get { return _attributes.HasFlag(FileAttributes.SparseFile); } }

        public Boolean IsReparsePoint { get { return _attributes.HasFlag(FileAttributes.ReparsePoint); } }

        public Boolean IsCompressed { get { return _attributes.HasFlag(FileAttributes.Compressed); } }

        public Boolean IsOffline { get { return _attributes.HasFlag(FileAttributes.Offline); } }

        public Boolean IsNotContentIndexed { get { return _attributes.HasFlag(FileAttributes.NotContentIndexed); } }

        public Boolean IsEncrypted { get { return _attributes.HasFlag(FileAttributes.Encrypted); } }
    }
}
