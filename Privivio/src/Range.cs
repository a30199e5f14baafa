using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Privivio
{
   /// <summary>
   /// Represents a range of values - generally numerical, whose length can be calculated.
   /// </summary>
   /// <typeparam name="T">The type of data contained in the range</typeparam>
   public sealed class Range<T>
   {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly T _start;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly T _end;

      /// <summary>
      /// Initializes a new instance of the <see cref="Privivio.Range&lt;T&gt;"/> class.
      /// </summary>
      /// <param name="start">The start.</param>
      /// <param name="end">The end.</param>
      [System.Diagnostics.DebuggerStepThrough()]
      public Range(T start, T end)
      {
         // No ordering is checked, so the end may come before the start.
         _start = start;
         _end = end;
      }

      /// <summary>
      /// Gets the start of the range.
      /// </summary>
      /// <value>The start of the range.</value>
      public T Start
      {
         [DebuggerStepThrough()]
         get
         {
            return _start;
         }
      }

      /// <summary>
      /// Gets the end of the range.
      /// </summary>
      /// <value>The end of the range.</value>
      public T End
      {
         [DebuggerStepThrough()]
         get
         {
            return _end;
         }
      }

      /// <summary>
      /// Gets the length.
      /// </summary>
      /// <value>The length.</value>
      public int Length
      {
         [DebuggerStepThrough()]
         get
         {
            // Unboxing through object needs T to be exactly int at run time; for any other T this
            // throws InvalidCastException. For example, a range from 3 to 10 gives 7. An end below
            // the start gives a negative length, and the subtraction can overflow silently.
            return (int)(object)_end - (int)(object)_start;
         }
      }

      /// <summary>
      /// Gets the long length.
      /// </summary>
      /// <value>The long length.</value>
      [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long")]
      public long LongLength
      {
         [DebuggerStepThrough()]
         get
         {
            // T must be exactly long, not int; an int boxed as object cannot be unboxed to long
            // and throws InvalidCastException.
            return (long)(object)_end - (long)(object)_start;
         }
      }

      /// <summary>
      /// Gets the single length.
      /// </summary>
      /// <value>The single length.</value>
      public float SingleLength
      {
         [DebuggerStepThrough()]
         get
         {
            // Valid only when T is float; a range from 1.5 to 4 gives 2.5.
            return (float)(object)_end - (float)(object)_start;
         }
      }

      /// <summary>
      /// Gets the double length.
      /// </summary>
      /// <value>The double length.</value>
      public double DoubleLength
      {
         [DebuggerStepThrough()]
         get
         {
            // Valid only when T is double; a float or int range throws InvalidCastException here.
            return (double)(object)_end - (double)(object)_start;
         }
      }
   }
}
