/*
 * Exception for failed native calls. It carries the native error code in HResult and a message
 * that NativeResult looks up for a language ID.
 */
namespace Privivio.Platform
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    [Serializable]
    public sealed class NativeException : SystemException
    {
        public NativeException()
        {
        }

        public NativeException(string message) : base(message)
        {
        }

        public NativeException(string message, int result) : base(message)
        {
            HResult = result;
        }

        public NativeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that lets the base exception restore its stored state.
        /// </summary>
        private NativeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public static NativeException Create(int result, int languageId)
        {
            return new NativeException(NativeResult.GetMessage(result, languageId), result);
        }

        public static NativeException Create(int result)
        {
            return Create(result, CultureInfo.CurrentCulture.LCID);
        }

        /// <summary>
        /// Reads the thread's last Win32 error, so call it directly after the failing P/Invoke,
        /// before another call overwrites it.
        /// </summary>
        public static NativeException Create()
        {
            return Create(Marshal.GetLastWin32Error(), CultureInfo.CurrentCulture.LCID);
        }
    }
}
