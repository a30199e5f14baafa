/*
 * Keeps one shared formatter per locale ID, built once in the static constructor, and hands them
 * out through Create. Subclasses spell numbers as words and report which noun form should follow a
 * number, with the type, gender and form given by the caller.
 */
namespace Privivio.Text {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public abstract class NumeralFormatter {

        /// <summary>
        /// Filled only by the static constructor and afterwards only read, so each locale ID maps
        /// to a single instance.
        /// </summary>
        static readonly Dictionary<int, NumeralFormatter>
            _formatters;

        [SuppressMessage("Microsoft.Performance", "CA1810")]
        static NumeralFormatter() {
            _formatters = new Dictionary<int, NumeralFormatter>();
            _formatters.Add(1033, new NumeralFormatter_enUS());
            _formatters.Add(1049, new NumeralFormatter_ruRU());
            _formatters.Add(2057, new NumeralFormatter_enGB());
        }

        /// <summary>
        /// Any ID missing from the table falls back to the 1033 entry. The same instance is
        /// returned on every call, so all callers share it.
        /// </summary>
        public static NumeralFormatter Create(int localeID) {
            NumeralFormatter result;
            if (_formatters.TryGetValue(localeID, out result)) {
                return result;
            } else {
                // return default one
                return _formatters[1033];
            }
        }

        protected NumeralFormatter() {
        }

        public abstract String NumeralNameFromValue(long numeralValue, NumeralType numeralType, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers);

        public abstract WordForms NounFormFromNumeral(long numeralValue, NumeralType numeralType, WordGender numeralGender, WordForms numeralForm);
    }
}
