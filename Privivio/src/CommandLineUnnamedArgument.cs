/*
 * Holds one positional command-line value, set once at construction and exposed read-only through
 * Value.
 */
using System.Diagnostics;
namespace Privivio {
    public sealed class CommandLineUnnamedArgument {
        private readonly string _value;

        #region Construction
        /// <summary>
        /// The value is stored as given, with no null or empty check.
        /// </summary>
        public CommandLineUnnamedArgument(string value) {
            _value = value;
        }

        #endregion

        #region Properties
        public string Value {
            // The debugger steps over this getter instead of into it.
            [DebuggerStepThrough]
            get {
                return _value;
            }
        }
        #endregion
    }
}
