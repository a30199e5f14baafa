using System.Diagnostics;


namespace Privivio
{
    /// <summary>
    ///   Provides data for handleable, updatable range events.
    /// </summary>
    /// <typeparam name="T">
    ///   The <see cref="T:System.Type"/> of the 
    ///   <see cref="P:Privivio.HandleRangeMutableEventArgs`1.Offset"/> and
    ///   <see cref="P:Privivio.HandleRangeMutableEventArgs`1.Length"/> properties.
    /// </typeparam>
    public sealed class HandleRangeMutableEventArgs<T> : HandleMutableEventArgs<T, T>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.HandleRangeMutableEventArgs`1"/> 
        ///   class.
        /// </summary>
        [DebuggerStepThrough]
        public HandleRangeMutableEventArgs()
        {
        }


        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.HandleRangeMutableEventArgs`1"/> 
        ///   class.
        /// </summary>
        /// <param name="offset">The offset of the range.</param>
        /// <param name="length">The length of the range.</param>
        [DebuggerStepThrough]
        public HandleRangeMutableEventArgs(T offset, T length)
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
                // Offset reads Value1, the first constructor argument. Keep this pairing in line
                // with the base constructor order.
                return Value1;
            }


            [DebuggerStepThrough]
            set
            {
                // The value is stored unchecked. After a handler sets it, Offset returns the new
                // value, because getter and setter share Value1.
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
                return Value2;
            }


            [DebuggerStepThrough]
            set
            {
                // Length is also stored unchecked. Nothing checks it against Offset, so any T
                // value set by a handler is kept.
                Value2 = value;
            }
        }
    }
}
