/*
 * Wraps another stream and forwards every operation to it, while feeding the bytes that pass
 * through Read and Write into two separate Crc32 objects, so reads and writes are tracked
 * independently. Read gives its checksum only the bytes the inner stream actually returned. Write
 * gives the full requested range once the inner write returns. Seek, Position and SetLength move
 * the inner stream but leave both checksums unchanged.
 */
using System;
using System.IO;

namespace Privivio.IO
{
    [CLSCompliant(false)]
    public sealed class Crc32Stream : Stream
    {
        private readonly Stream _stream;
        private readonly Crc32 _crc32Read;
        private readonly Crc32 _crc32Write;

        public Crc32Stream(Stream stream)
        {
            _stream = stream;
            _crc32Read = new Crc32();
            _crc32Write = new Crc32();
        }

        public UInt32 Crc32Read { get { return _crc32Read.Value; } }

        public UInt32 Crc32Write { get { return _crc32Write.Value; } }

        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            Int32 bytesRead = _stream.Read(buffer, offset, count);

            // Uses bytesRead rather than count, so a short read adds only the filled part of the
            // buffer and a zero-byte read at end of stream adds nothing.
            _crc32Read.ComputeHash2(buffer, offset, bytesRead);

            return bytesRead;
        }

        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            // The inner write runs first, so if it throws, the write checksum is not updated.
            _stream.Write(buffer, offset, count);

            _crc32Write.ComputeHash2(buffer, offset, count);
        }

        public override Int64 Seek(Int64 offset, SeekOrigin origin) { return _stream.Seek(offset, origin); }

        public override void SetLength(Int64 value) { _stream.SetLength(value); }

        public override void Flush() { _stream.Flush(); }

        public override Boolean CanRead { get { return _stream.CanRead; } }

        public override Boolean CanWrite { get { return _stream.CanWrite; } }

        public override Boolean CanSeek { get { return _stream.CanSeek; } }

        public override Int64 Length { get { return _stream.Length; } }

        public override Int64 Position { get { return _stream.Position; } set { _stream.Position = value; } }
    }
}
