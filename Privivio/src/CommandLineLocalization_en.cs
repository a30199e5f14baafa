/*
 * Builds the English user-facing messages and headings for command-line parsing errors. Each
 * message is a String.Format template filled with a spelled-out number from the locale's
 * NumeralFormatter and a matching noun chosen from a two-element form array.
 * WordFormIndexFromNumeral picks the noun form and NumeralNameFromValue spells the number, using
 * identical settings so the two agree. Subclasses pass a locale ID to the constructor, which fixes
 * both the numeral formatter and the culture used for every format call.
 */
namespace Privivio {
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;

    using Privivio.Text;

    /// <summary>
    /// Abstract, so only a subclass can create it; the subclass supplies the locale ID that fixes
    /// the numeral wording and the format culture.
    /// </summary>
    abstract class CommandLineLocalization_en : CommandLineLocalization {

        /// <summary>
        /// Index 0 is the singular form and index 1 the plural, matching WordFormIndexFromNumeral;
        /// the verb is included so "argument was" and "arguments were" also agree with the number.
        /// </summary>
        static readonly String[]
            ArgumentForms  = new String[] { "argument was", "arguments were", };

        static readonly String[]
            InstanceForms  = new String[] { "instance", "instances", };

        static readonly String[]
            ParameterForms = new String[] { "parameter", "parameters", };

        static readonly String[]
            TimeForms      = new String[] { "time", "times", };

#region Fields

        /// <summary>
        /// Shared by both private helpers, so every spelled number and its noun come from the same
        /// locale rules.
        /// </summary>
        readonly NumeralFormatter _numeralFormatter;

        /// <summary>
        /// Passed to every String.Format and AppendFormat call and returned by FormatProvider.
        /// </summary>
        readonly CultureInfo _cultureInfo;

#endregion

#region Constructors

        /// <summary>
        /// NumeralFormatter.Create falls back to its 1033 entry for an unknown ID, while
        /// CultureInfo.GetCultureInfo throws for an ID it does not recognise, so an unknown ID
        /// still fails here.
        /// </summary>
        protected CommandLineLocalization_en(int localeID) {
            _numeralFormatter = NumeralFormatter.Create(localeID);
            _cultureInfo      = CultureInfo.GetCultureInfo(localeID);
        }

#endregion

#region Private Methods

        /// <summary>
        /// Maps the formatter's noun form to an index into the two-element form arrays. Any result
        /// other than EN_Plural yields 0, the first form.
        /// </summary>
        int WordFormIndexFromNumeral(long value) {
            switch (_numeralFormatter.NounFormFromNumeral(value, NumeralType.Cardinal, WordGender.Neuter, WordForms.EN_Singular)) {
                case WordForms.EN_Singular: return 0;
                case WordForms.EN_Plural: return 1;
            }
            // should not happen
            return 0;
        }

        /// <summary>
        /// Uses the same cardinal, neuter, EN_Singular settings as WordFormIndexFromNumeral, so the
        /// spelled number and its noun form agree.
        /// </summary>
        String NumeralNameFromValue(long value) {
            return _numeralFormatter.NumeralNameFromValue(value, NumeralType.Cardinal, WordGender.Neuter, WordForms.EN_Singular, false);
        }

#endregion

#region Overridden Methods

        public override String HeadingUsage() {
            return "Usage:";
        }

        public override String HeadingParameters() {
            return "Parameters:";
        }

        public override String MessageNamedArgumentIsUnknown(String argumentName) {
            return String.Format(_cultureInfo,
                "Argument '{0}' is unknown.",
                    argumentName
            );
        }

        /// <summary>
        /// A count of zero gets its own sentence, "was not specified", instead of spelling zero
        /// followed by "times". The time/times noun follows count and the instance/instances noun
        /// follows limit, each chosen on its own.
        /// </summary>
        public override String MessageNamedArgumentShortage(String argumentName, int count, int limit) {
            if (count == 0) {
                return String.Format(_cultureInfo,
                    "Argument '{0}' was not specified. At least {1} argument {2} expected.",
                        argumentName,
                        NumeralNameFromValue(limit),
                        InstanceForms[WordFormIndexFromNumeral(limit)]
                );
            } else {
                return String.Format(_cultureInfo,
                    "Argument '{0}' was specified {1} {2}. At least {3} argument {4} expected.",
                        argumentName,
                        NumeralNameFromValue(count),
                        TimeForms[WordFormIndexFromNumeral(count)],
                        NumeralNameFromValue(limit),
                        InstanceForms[WordFormIndexFromNumeral(limit)]
                );
            }
        }

        /// <summary>
        /// Same layout as the nonzero branch of MessageNamedArgumentShortage, with "At most" in
        /// place of "At least".
        /// </summary>
        public override String MessageNamedArgumentExcess(String argumentName, int count, int limit) {
            return String.Format(_cultureInfo,
                "Argument '{0}' was specified {1} {2}. At most {3} argument {4} expected.",
                    argumentName,
                    NumeralNameFromValue(count),
                    TimeForms[WordFormIndexFromNumeral(count)],
                    NumeralNameFromValue(limit),
                    InstanceForms[WordFormIndexFromNumeral(limit)]
            );
        }

        /// <summary>
        /// arguments holds the expected names and must have at least one, because arguments[0] is
        /// written inside the opening parenthesis. The remaining names are added after it,
        /// separated by commas, and ")." closes the list. In the nonzero branch the sentence opens
        /// with the spelled count, so WordCase.ToTitle is applied to it.
        /// </summary>
        public override String MessageUnnamedArgumentShortage(int count, int limit, String[] arguments) {
            StringBuilder builder = new StringBuilder();
            if (count == 0) {
                builder.AppendFormat(_cultureInfo,
                    "No unnamed argument was specified. At least {0} unnamed {1} expected ({2}",
                        NumeralNameFromValue(limit),
                        ArgumentForms[WordFormIndexFromNumeral(limit)],
                        arguments[0]
                );
            } else {
                builder.AppendFormat(_cultureInfo,
                    "{0} unnamed {1} specified. At least {2} unnamed {3} expected ({4}",
                        WordCase.ToTitle(NumeralNameFromValue(count), _cultureInfo),
                        ArgumentForms[WordFormIndexFromNumeral(count)],
                        NumeralNameFromValue(limit),
                        ArgumentForms[WordFormIndexFromNumeral(limit)],
                        arguments[0]
                );
            }
            // Starts at 1 because the first name is already in the opening format.
            for (int i = 1; i < arguments.Length; i++) {
                builder.AppendFormat(_cultureInfo,
                    ", {0}",
                        arguments[i]
                );
            }
            builder.Append(").");
            return builder.ToString();
        }

        /// <summary>
        /// A limit of zero switches to "No unnamed arguments expected" rather than spelling zero
        /// after "At most".
        /// </summary>
        public override String MessageUnnamedArgumentExcess(int count, int limit) {
            if (limit == 0) {
                return String.Format(_cultureInfo,
                    "{0} unnamed {1} specified. No unnamed arguments expected.",
                        WordCase.ToTitle(NumeralNameFromValue(count), _cultureInfo),
                        ArgumentForms[WordFormIndexFromNumeral(count)]
                );
            } else {
                return String.Format(_cultureInfo,
                    "{0} unnamed {1} specified. At most {2} unnamed {3} expected.",
                        WordCase.ToTitle(NumeralNameFromValue(count), _cultureInfo),
                        ArgumentForms[WordFormIndexFromNumeral(count)],
                        NumeralNameFromValue(limit),
                        ArgumentForms[WordFormIndexFromNumeral(limit)]
                );
            }
        }

        /// <summary>
        /// The noun follows the number of names, so with two names the plural form is chosen and
        /// the result reads like "Argument 'x' is missing parameters 'a', 'b'." parameterNames must
        /// not be empty, because parameterNames[0] is read unconditionally.
        /// </summary>
        public override String MessageParameterShortage(String argumentName, String[] parameterNames) {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(_cultureInfo,
                "Argument '{0}' is missing {1} '{2}'",
                    argumentName,
                    ParameterForms[WordFormIndexFromNumeral(parameterNames.Length)],
                    parameterNames[0]
            );
            for (int i = 1; i < parameterNames.Length; i++) {
                builder.AppendFormat(_cultureInfo,
                    ", '{0}'",
                        parameterNames[i]
                );
            }
            builder.Append(".");
            return builder.ToString();
        }

        /// <summary>
        /// Each integer type gets its numeric range and every other type gets its full name. For
        /// Byte, parameter "n" and argument "x", the result is "Parameter 'n' of argument 'x' must
        /// be integer from 0 to 255".
        /// </summary>
        public override String MessageParameterTypeIsInvalid(String argumentName, String parameterName, Type parameterType) {
            if (parameterType == null)
                throw new ArgumentNullException("parameterType");

            String message;
            // The tests compare exact Type identity, so a nullable integer or an enum type falls
            // through to the "convertible to type" branch.
            if (parameterType == typeof(SByte))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        SByte.MinValue,
                        SByte.MaxValue
                );

            else if (parameterType == typeof(Byte))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        Byte.MinValue,
                        Byte.MaxValue
                );

            else if (parameterType == typeof(Int16))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        Int16.MinValue,
                        Int16.MaxValue
                );

            else if (parameterType == typeof(UInt16))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        UInt16.MinValue,
                        UInt16.MaxValue
                );

            else if (parameterType == typeof(Int32))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        Int32.MinValue,
                        Int32.MaxValue
                );

            else if (parameterType == typeof(UInt32))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        UInt32.MinValue,
                        UInt32.MaxValue
                );

            else if (parameterType == typeof(Int64))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        Int64.MinValue,
                        Int64.MaxValue
                );

            else if (parameterType == typeof(UInt64))
                message = String.Format(_cultureInfo,
                    "integer from {0} to {1}",
                        UInt64.MinValue,
                        UInt64.MaxValue
                );

            else
                message = String.Format(_cultureInfo,
                    "convertible to type '{0}'",
                        parameterType.FullName
                );

            // Placeholder {1} comes before {0}, so the parameter name appears ahead of the
            // argument name even though the argument name is passed first.
            return String.Format(_cultureInfo,
                "Parameter '{1}' of argument '{0}' must be {2}",
                    argumentName,
                    parameterName,
                    message
            );
        }

        /// <summary>
        /// Exposes the same culture used to format these messages.
        /// </summary>
        public override IFormatProvider FormatProvider {
            [DebuggerStepThrough]
            get { return _cultureInfo; }
        }

#endregion

    }
}
