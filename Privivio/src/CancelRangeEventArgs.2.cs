using System.Diagnostics;


namespace Privivio
{
    /// <summary>
    ///   Provides data for cancelable range events.
    /// </summary>
    /// <typeparam name="T">
    ///   The <see cref="T:System.Type"/> of the <see cref="P:Privivio.CancelRangeEventArgs`1.Offset"/> 
    ///   and <see cref="P:Privivio.CancelRangeEventArgs`1.Length"/> properties.
    /// </typeparam>
    public sealed class CancelRangeEventArgs<T> : CancelEventArgs<T, T>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.CancelRangeEventArgs`1"/> class.
        /// </summary>
        /// <param name="offset">The offset of the range.</param>
        /// <param name="length">The length of the range.</param>
        [DebuggerStepThrough]
        public CancelRangeEventArgs(T offset, T length)
            : base(offset, length)
        {
        }


        /// <summary>
        ///   Gets the offset of the range.
        /// </summary>
        public T Offset
        {
            [DebuggerStepThrough]
            get
            {
                // Offset reads Value1, the first constructor argument. This class adds no setter,
                // so handlers cannot change the range through it.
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
                // Length reads Value2, the second argument passed to the base constructor.
                return Value2;
            }
        }
    }
}
