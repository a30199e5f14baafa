using System;
using System.Diagnostics;

namespace Privivio
{
   /// <summary>
   /// Defines a base class for implementing the <see cref="IDisposable"/> pattern.
   /// </summary>
   /// <seealso cref="System.IDisposable"/>
   public abstract class DisposableBase : IDisposable
   {
      #region Private/Protected Members
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool _isDisposed;

      /// <summary>
      /// Checks to see if the object has been disposed, and if so throws a 
      /// <see cref="ObjectDisposedException" />.
      /// </summary>
      [DebuggerStepThrough()]
      protected void CheckDisposed()
      {
         if (_isDisposed)
         {
            // The full type name of the derived class is used as the object name in the exception.
            throw new ObjectDisposedException(GetType().FullName);
         }
      }

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources
      /// </summary>
      /// <param name="disposing">
      /// <c>true</c> to release both managed and unmanaged resources; 
      /// <c>false</c> to release only unmanaged resources.
      /// </param>
      [DebuggerStepThrough()]
      protected virtual void Dispose(bool disposing)
      {
         // The flag is set before the event is raised, so handlers and overrides already see
         // IsDisposed as true.
         _isDisposed = true;

         // The event is raised only on explicit disposal, never from the finalizer, so handlers
         // never run on the finalizer thread.
         if (disposing)
         {
            if (Disposed != null)
            {
               // Handlers run synchronously, and an exception from one of them propagates out of
               // Dispose.
               Disposed(this, EventArgs.Empty);
            }
         }
      }
      #endregion

      #region Constructors
      /// <summary>
      ///  Initializes a new instance of the <see cref="DisposableBase"/> class.
      /// </summary>
      [DebuggerStepThrough()]
      protected DisposableBase()
      {
      }

      /// <summary>
      /// Releases unmanaged resources and performs other cleanup operations before 
      /// the <see cref="Privivio.DisposableBase" /> is reclaimed by garbage
      /// collection.
      /// </summary>
      ~DisposableBase()
      {
         // This is skipped when disposal has already happened, so Dispose(false) is never called
         // on an object that was already disposed.
         if (!_isDisposed)
         {
            Dispose(false);
         }
      }
      #endregion

      #region Public Members
      /// <summary>
      /// Gets a value indicating whether this instance is disposed.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
      /// </value>
      [System.ComponentModel.Browsable(false)]
      public bool IsDisposed
      {
         [DebuggerStepThrough()]
         get
         {
            return _isDisposed;
         }
      }

      /// <summary>
      /// Occurs when the instance is disposed.
      /// </summary>
      public event EventHandler Disposed;
      #endregion

      #region IDisposable
#pragma warning disable 1587
      // <summary>
      // Performs application-defined tasks associated with freeing, releasing, or 
      // resetting unmanaged resources.
      // </summary>
      // <remarks>
      // Do not make this method virtual.
      // A derived class should not be able to override this method.
      //
      // This <see cref="IDisposable.Dispose">Dispose</see> overload disposes the 
      // object and its resources. GC.SuppressFinalize is used in case a subclass of 
      // this type implements a finalizer.
      //
      // Dispose(true) is only called while the instance is not yet disposed, because 
      // Dispose can be called more than once, and Dispose(true) should be called at 
      // most once.
      // </remarks>
#pragma warning restore
      [DebuggerStepThrough()]
      public void Dispose()
      {
         // This guard makes repeated calls do nothing, so Dispose(true) and the event run at most
         // once.
         if (!_isDisposed)
         {
            Dispose(true);
            // The finalizer is suppressed only after Dispose(true) returns, so if an override
            // throws, the finalizer still runs later.
            GC.SuppressFinalize(this);
         }
      }
      #endregion
   }
}
