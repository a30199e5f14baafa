using System.Diagnostics;


namespace Privivio
{
    /// <summary>
    ///   Provides data for events that report on progress.
    /// </summary>
    /// <typeparam name="T">
    ///   The <see cref="T:System.Type"/> of the <see cref="P:Privivio.ProgressEventArgs`1.Total"/> and
    ///   <see cref="P:Privivio.ProgressEventArgs`1.Complete"/> properties.
    /// </typeparam>
    public sealed class ProgressEventArgs<T> : EventArgs<T, T>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="T:Privivio.ProgressEventArgs`1"/> class.
        /// </summary>
        /// <param name="total">The total work expected.</param>
        /// <param name="complete">The work completed thus far.</param>
        [DebuggerStepThrough]
        public ProgressEventArgs(T total, T complete)
            : base(total, complete)
        {
        }


        /// <summary>
        ///   Gets the total work expected.
        /// </summary>
        public T Total
        {
            [DebuggerStepThrough]
            get
            {
                // Total is the first constructor argument, ahead of complete. Both are of type T,
                // so a call passing them in reverse order still compiles.
                return Value1;
            }
        }


        /// <summary>
        ///   Gets the work completed thus far.
        /// </summary>
        public T Complete
        {
            [DebuggerStepThrough]
            get
            {
                // Complete is returned as given. Nothing here keeps it at or below Total.
                return Value2;
            }
        }
    }
}
