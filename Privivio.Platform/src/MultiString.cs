using System;
using System.Collections.Generic;
using System.Text;

namespace Privivio.Platform
{
    /// <summary>
    /// Helper methods for working with the multi-string format.
    /// </summary>
    public static class MultiString
    {
        /// <summary>
        /// Converts a chracter array into a multi string array.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <returns>An object representing the strings.</returns>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/aa365247(VS.85).aspx#remarks
        /// </remarks>
        public static string[] GetStrings(ArraySegment<char> data)
        {
            // Find all of the indices of null characters in the string.
            List<int> index = new List<int>();
            // The segment's offset always starts the first string.
            index.Add(data.Offset);
            // The last char is skipped so the final terminator does not start an empty extra
            // string.
            for (int i = data.Offset; i < data.Offset + data.Count - 1; i++)
            {
                if (data.Array[i] == '\0')
                {
                    index.Add(i + 1);
                }
            }

            // Build an array that represents each string.
            string[] strings = new string[index.Count - 1];
            for (int i = 0; i < strings.Length; i++)
            {
                // The length leaves out the null that ends each string.
                strings[i] = new string(data.Array, index[i], index[i + 1] - index[i] - 1);
            }

            return strings;
        }

        /// <summary>
        /// Converts a byte array into a multi string array.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <param name="encoding">The string encoding to use.</param>
        /// <returns>An object representing the strings.</returns>
        public static string[] GetStrings(ArraySegment<byte> data, Encoding encoding)
        {
            // The encoding must match the stored data, for example Unicode for registry
            // multi-strings.
            char[] chars = encoding.GetChars(data.Array, data.Offset, data.Count);
            return GetStrings(new ArraySegment<char>(chars));
        }

        /// <summary>
        /// Converts a multi string array into a byte array.
        /// </summary>
        /// <param name="strings">The strings to convert.</param>
        /// <param name="encoding">The string encoding to use.</param>
        /// <returns>A byte array representing the strings.</returns>
        public static byte[] GetBytes(string[] strings, Encoding encoding)
        {
            // The initial 2 bytes are the final double-null terminator. The per-string 2 bytes
            // assume a two-byte null, as in UTF-16.
            int length = 2;
            foreach (string str in strings)
            {
                length += encoding.GetByteCount(str);
                length += 2;
            }

            // A new array is zero-filled, so the terminators need no explicit write.
            byte[] array = new byte[length];
            int index = 0;
            foreach (string str in strings)
            {
                // Skipping 2 bytes after each string leaves its zero-filled null terminator in
                // place.
                index += encoding.GetBytes(str, 0, str.Length, array, index);
                index += 2;
            }

            return array;
        }
    }
}
