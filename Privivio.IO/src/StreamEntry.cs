/*
 * Copies a raw StreamEntryData record into an immutable name and 64-bit size.
 */
using System;

namespace Privivio.IO
{
    public sealed class StreamEntry
    {
        private readonly string _name;
        private readonly Int64 _size;

        internal StreamEntry(StreamEntryData data)
        {
            // Keeps the text before the first '\0'. Without one, IndexOf gives -1 and construction
            // throws.
            _name = new String(data.Name, 0, Array.IndexOf<char>(data.Name, '\0'));
            _size = ((Int64)data.SizeHigh << 32) + (Int64)data.SizeLow;
        }

        public String Name { get { return _name; } }

        public Int64 Size { get { return _size; } }
    }
}
