/*
 * Carries a value that event handlers may replace, plus an IsHandled flag that starts false.
 * Because both are settable, handlers can write a result and a handled mark back to the code that
 * raised the event. The parameterless constructor leaves Value at default(T).
 */
namespace Privivio {
    using System;
    using System.Diagnostics;

    public class HandleMutableEventArgs<T> : EventArgs {

#region Fields

        T _value;
        Boolean _isHandled;

#endregion

#region Constructors

        [DebuggerStepThrough]
        public HandleMutableEventArgs() {
            _value = default(T);
        }

        [DebuggerStepThrough]
        public HandleMutableEventArgs(T value) {
            _value = value;
        }

#endregion

#region Properties

        public T Value {
            [DebuggerStepThrough]
            get { return _value; }
            [DebuggerStepThrough]
            set { _value = value; }
        }

        public Boolean IsHandled {
            [DebuggerStepThrough]
            get { return _isHandled; }
            [DebuggerStepThrough]
            set { _isHandled = value; }
        }

#endregion

    }
}
