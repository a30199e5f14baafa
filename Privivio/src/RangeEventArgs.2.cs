using System.Diagnostics;


namespace Privivio
{
    /// <summary>
    ///   Provides data for range events.
    /// </summary>
    /// <typeparam name="T">
    ///   The <see cref="T:System.Type"/> of the <see cref="P:Privivio.RangeEventArgs`1.Offset"/> and
    ///   <see cref="P:Privivio.RangeEventArgs`1.Length"/> properties.
    /// </typeparam>
    public sealed class RangeEventArgs<T> : EventArgs<T, T>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.RangeEventArgs`1"/> type.
        /// </summary>
        /// <param name="offset">The offset of the range.</param>
        /// <param name="length">The length of the range.</param>
        [DebuggerStepThrough]
        public RangeEventArgs(T offset, T length)
            : base(offset, length)
        {
        }


        /// <summary>
        ///   Gets the offset of the range.
        /// </summary>
        public T Offset
        {
            // DebuggerStepThrough makes the debugger step over this getter instead of into it. The
            // same holds for every accessor below.
            [DebuggerStepThrough]
            get
            {
                // Offset reads Value1, the first argument passed to the base constructor. Both
                // values are of type T, so a swapped pairing would still compile.
                return Value1;
            }
        }


        /// <summary>
        ///   Gets the length of the range.
        /// </summary>
        public T Length
        {
            [DebuggerStepThrough]
            get
            {
                return Value2;
            }
        }
    }
}
