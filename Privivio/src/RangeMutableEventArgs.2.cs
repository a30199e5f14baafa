using System.Diagnostics;


namespace Privivio
{
    /// <summary>
    ///   Provides data for updatable range events.
    /// </summary>
    /// <typeparam name="T">
    ///   The <see cref="T:System.Type"/> of the <see cref="P:Privivio.RangeMutableEventArgs`1.Offset"/> and
    ///   <see cref="P:Privivio.RangeMutableEventArgs`1.Length"/> properties.
    /// </typeparam>
    public sealed class RangeMutableEventArgs<T> : MutableEventArgs<T, T>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.RangeMutableEventArgs`1"/> type.
        /// </summary>
        [DebuggerStepThrough]
        public RangeMutableEventArgs()
        {
        }


        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.RangeMutableEventArgs`1"/> type.
        /// </summary>
        /// <param name="offset">The offset of the range.</param>
        /// <param name="length">The length of the range.</param>
        [DebuggerStepThrough]
        public RangeMutableEventArgs(T offset, T length)
            : base(offset, length)
        {
        }


        /// <summary>
        ///   Gets or sets the offset of the range.
        /// </summary>
        public T Offset
        {
            [DebuggerStepThrough]
            get
            {
                return Value1;
            }


            [DebuggerStepThrough]
            set
            {
                // The setter stores the value unchecked. After a handler sets it, Offset returns
                // the new value, because getter and setter share Value1.
                Value1 = value;
            }
        }


        /// <summary>
        ///   Gets or sets the length of the range.
        /// </summary>
        public T Length
        {
            [DebuggerStepThrough]
            get
            {
                // Length reads Value2, the second constructor argument, matching the order offset
                // then length.
                return Value2;
            }


            [DebuggerStepThrough]
            set
            {
                // Any value is kept as given. Nothing checks the new length against Offset.
                Value2 = value;
            }
        }
    }
}
