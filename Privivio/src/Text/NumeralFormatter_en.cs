/*
 * Turns an Int64 into English cardinal or ordinal words. It splits the number into groups of three
 * digits and names each group through the hundreds-tens-units helpers, then appends that group's
 * word from the array given to the constructor. NumeralNameFromValue picks the cardinal or ordinal
 * path by numeral type, and NounFormFromNumeral chooses singular or plural for a following noun.
 * Subclasses supply only the locale ID and the group words. A value that no word table covers is
 * written as its digits in brackets, formatted with the culture's number format.
 */
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace Privivio.Text
{
	/// <summary>Provides the language specific implementation for <see cref="Privivio.Text.NumeralFormatter"/> in English.</summary>
	internal abstract class NumeralFormatter_en : NumeralFormatter
	{
		/// <summary>
		/// Words appended after each three-digit group: index 0 follows the lowest group and index
		/// 3 the highest. They are joined without a separator, so any nonempty entry must carry its
		/// own leading space. At least four entries are needed, because group naming reads indexes
		/// 0 to 3.
		/// </summary>
		private readonly String[] _unitForms;
		private readonly CultureInfo _cultureInfo;
		/// <summary>
		/// Number format of the locale, used by every bracketed digit fallback so the digits follow
		/// that culture's formatting.
		/// </summary>
		private readonly IFormatProvider _numberProvider;

		/// <summary>Creates a new instance of the numeral formatter.</summary>
		/// <param name="localeID">Numeric locale identifier for this culture.</param>
		/// <param name="unitForms">Array of unit forms grouping digits in the number.</param>
		protected NumeralFormatter_en(Int32 localeID, params String[] unitForms)
		{
			// An unknown locale ID makes the constructor throw here, before any field is set.
			_cultureInfo = new CultureInfo(localeID);
			_numberProvider = _cultureInfo.NumberFormat;
			_unitForms = unitForms;
		}

		#region Private Methods

		/// <summary>
		/// Covers only 0 to 19 and the exact tens 20 to 90. Any other value, such as 21, comes back
		/// as "[21]", so callers must split compound values first.
		/// </summary>
		private String CardinalNameFromValueInternal(Int64 numeralValue)
		{
			switch (numeralValue)
			{
				case 0: return "zero";
				case 1: return "one";
				case 2: return "two";
				case 3: return "three";
				case 4: return "four";
				case 5: return "five";
				case 6: return "six";
				case 7: return "seven";
				case 8: return "eight";
				case 9: return "nine";
				case 10: return "ten";
				case 11: return "eleven";
				case 12: return "twelve";
				case 13: return "thirteen";
				case 14: return "fourteen";
				case 15: return "fifteen";
				case 16: return "sixteen";
				case 17: return "seventeen";
				case 18: return "eighteen";
				case 19: return "nineteen";
				case 20: return "twenty";
				case 30: return "thirty";
				case 40: return "forty";
				case 50: return "fifty";
				case 60: return "sixty";
				case 70: return "seventy";
				case 80: return "eighty";
				case 90: return "ninety";
				default:
					return String.Format(_numberProvider, "[{0}]", numeralValue);
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "suppressExtraNumbers")]
		private String CardinalNameFromValueInternal(Int64 numeralValue, Boolean suppressExtraNumbers)
		{
			String formattedValue = String.Format(_numberProvider, "[{0}]", numeralValue);

			// Reads only the lowest three digits, so callers pass one group from 0 to 999. For 342
			// this gives unit 2, tens 4 and hundreds 3, which yields "three hundred and forty
			// two", with a space and no hyphen between the tens and units.
			Int64 unit = (numeralValue / 1) % 10;
			Int64 tens = (numeralValue / 10) % 10;
			Int64 hundreds = (numeralValue / 100) % 10;
			if (hundreds == 0) {
				// Values below 20 are looked up whole as tens * 10 + unit, so 13 is found
				// directly, and a zero group gives "zero".
				if (tens < 2) {
					// from 1 to 19
					formattedValue = CardinalNameFromValueInternal(tens * 10 + unit);
				} else {
					if (unit == 0) {
						// 2x
						formattedValue = CardinalNameFromValueInternal(tens * 10);
					} else {
						// [2x] [x]
						formattedValue = CardinalNameFromValueInternal(tens * 10) + " " + CardinalNameFromValueInternal(unit);
					}
				}
			} else {
				// An exact hundred such as 300 gives "three hundred", while 305 gives "three
				// hundred and five".
				if (tens == 0) {
					if (unit == 0) {
						// 100-900
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred";
					} else {
						// [1x0-9x0] and [x]
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + CardinalNameFromValueInternal(unit);
					}
				} else if (tens == 1) {
					// [1x0-9x0] and 10...19
					formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + CardinalNameFromValueInternal(tens * 10 + unit);
				} else {
					if (unit == 0) {
						// [1x0-9x0] and [2x]
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + CardinalNameFromValueInternal(tens * 10);
					} else {
						// [1x0-9x0] and [2x] [x]
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + CardinalNameFromValueInternal(tens * 10) + " " + CardinalNameFromValueInternal(unit);
					}
				}
			}
			return formattedValue;
		}

		[SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "numeralForm")]
		[SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "numeralGender")]
		private String CardinalStringFromNumber(Int64 numeralValue, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers)
		{
			// Splits the value into three-digit groups. For 2005017, million is 2, thousand is 5
			// and unit is 17, which gives "two million five thousand seventeen". Zero groups such
			// as the one above 10^9 in this example are skipped.
			Int64 unit = (numeralValue / 1) % 1000;
			Int64 thousand = (numeralValue / 1000) % 1000;
			Int64 million = (numeralValue / 1000000) % 1000;
			Int64 milliard = (numeralValue / 1000000000) % 1000;

			String formattedValue = String.Empty;
			if (milliard > 0)
			{
				// A space is added only when an earlier group has already written text, so the
				// result never starts with a space.
				formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(milliard, suppressExtraNumbers) + _unitForms[3];
				// After the first nonzero group is written, later groups receive false instead of
				// the caller's value.
				suppressExtraNumbers = false;
			}
			if (million > 0)
			{
				formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(million, suppressExtraNumbers) + _unitForms[2];
				suppressExtraNumbers = false;
			}
			if (thousand > 0)
			{
				formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(thousand, suppressExtraNumbers) + _unitForms[1];
				suppressExtraNumbers = false;
			}
			// The lowest group is written when it is nonzero or when nothing came before it. So 0
			// gives "zero", while 1000 gives "one thousand" with no trailing "zero".
			if (unit > 0 || formattedValue.Length == 0)
			{
				formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(unit, suppressExtraNumbers) + _unitForms[0];
			}
			return formattedValue;
		}




		/// <summary>
		/// Has no entry for 0, so an ordinal request for zero comes out as "[0]".
		/// </summary>
		private String OrdinalNameFromValueInternal(Int64 numeralValue)
		{
			switch (numeralValue)
			{
				case 1: return "first";
				case 2: return "second";
				case 3: return "third";
				case 4: return "fourth";
				case 5: return "fifth";
				case 6: return "sixth";
				case 7: return "seventh";
				case 8: return "eighth";
				case 9: return "ninth";
				case 10: return "tenth";
				case 11: return "eleventh";
				case 12: return "twelfth";
				case 13: return "thirteenth";
				case 14: return "fourteenth";
				case 15: return "fifteenth";
				case 16: return "sixteenth";
				case 17: return "seventeenth";
				case 18: return "eighteenth";
				case 19: return "nineteenth";
				case 20: return "twentieth";
				case 30: return "thirtieth";
				case 40: return "fortieth";
				case 50: return "fiftieth";
				case 60: return "sixtieth";
				case 70: return "seventieth";
				case 80: return "eightieth";
				case 90: return "ninetieth";
				default:
					return String.Format(_numberProvider, "[{0}]", numeralValue);
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "suppressExtraNumbers")]
		private String OrdinalNameFromValueInternal(Int64 numeralValue, Boolean suppressExtraNumbers)
		{
			String formattedValue = String.Format(_numberProvider, "[{0}]", numeralValue);

			// Only the last word takes the ordinal form and the words before it stay cardinal. For
			// 342 the result is "three hundred and forty second".
			Int64 unit = (numeralValue / 1) % 10;
			Int64 tens = (numeralValue / 10) % 10;
			Int64 hundreds = (numeralValue / 100) % 10;
			if (hundreds == 0) {
				if (tens < 2) {
					// from 1 to 19
					formattedValue = OrdinalNameFromValueInternal(tens * 10 + unit);
				} else {
					// An exact tens value becomes wholly ordinal, so 40 gives "fortieth", while 45
					// gives "forty fifth".
					if (unit == 0) {
						// 2x
						formattedValue = OrdinalNameFromValueInternal(tens * 10);
					} else {
						// [2x] [x]
						formattedValue = CardinalNameFromValueInternal(tens * 10) + " " + OrdinalNameFromValueInternal(unit);
					}
				}
			} else {
				if (tens == 0) {
					// For an exact hundred, the hundreds digit stays cardinal and "hundred"
					// takes the ordinal ending: "three hundredth".
					if (unit == 0) {
						// 100-900
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundredth";
					} else {
						// [1x0-9x0] and [x]
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + OrdinalNameFromValueInternal(unit);
					}
				} else if (tens == 1) {
					// [1x0-9x0] and 10...19
					formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + OrdinalNameFromValueInternal(tens * 10 + unit);
				} else {
					if (unit == 0) {
						// [1x0-9x0] and [2x]
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + OrdinalNameFromValueInternal(tens * 10);
					} else {
						// [1x0-9x0] and [2x] [x]
						formattedValue = CardinalNameFromValueInternal(hundreds) + " hundred and " + CardinalNameFromValueInternal(tens * 10) + " " + OrdinalNameFromValueInternal(unit);
					}
				}
			}
			return formattedValue;
		}

		[SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "numeralForm")]
		[SuppressMessage("Microsoft.Usage", "CA1801", MessageId = "numeralGender")]
		private String OrdinalNameFromValue(Int64 numeralValue, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers)
		{
			// Uses the same grouping as the cardinal path. Only the lowest nonzero group carries
			// the ordinal ending.
			Int64 unit = (numeralValue / 1) % 1000;
			Int64 thousand = (numeralValue / 1000) % 1000;
			Int64 million = (numeralValue / 1000000) % 1000;
			Int64 milliard = (numeralValue / 1000000000) % 1000;

			String formattedValue = String.Empty;
			if (milliard > 0)
			{
				// A group is ordinal only when every group below it is zero: its number stays
				// cardinal and its unit word takes "th". For 5000000 this gives "five millionth",
				// while for 5000001 the million group stays cardinal.
				if (million <= 0 && thousand <= 0 && unit <= 0)
				{
					formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(milliard, suppressExtraNumbers) + _unitForms[3] + "th";
				}
				else
				{
					formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(milliard, suppressExtraNumbers) + _unitForms[3];
				}
				suppressExtraNumbers = false;
			}
			if (million > 0)
			{
				if (thousand <= 0 && unit <= 0)
				{
					formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(million, suppressExtraNumbers) + _unitForms[2] + "th";
				}
				else
				{
					formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(million, suppressExtraNumbers) + _unitForms[2];
				}
				suppressExtraNumbers = false;
			}
			if (thousand > 0)
			{
				// For 3000 the thousand group is the last nonzero group, so the result is "three
				// thousandth".
				if (unit <= 0)
				{
					formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(thousand, suppressExtraNumbers) + _unitForms[1] + "th";
				}
				else
				{
					formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + CardinalNameFromValueInternal(thousand, suppressExtraNumbers) + _unitForms[1];
				}
				suppressExtraNumbers = false;
			}
			// When the unit group is zero and a higher group exists, that group's "th" suffix
			// already made the result ordinal, so no unit word is added. The words for a nonzero
			// unit group come from the ordinal helper, and _unitForms[0] is appended after them.
			if (unit > 0 || formattedValue.Length == 0)
			{
				formattedValue = formattedValue + (formattedValue.Length == 0 ? String.Empty : " ") + OrdinalNameFromValueInternal(unit, suppressExtraNumbers) + _unitForms[0];
			}
			return formattedValue;
		}

		#endregion

		#region NumeralFormatter Members

		/// <summary>
		/// Gender and form are passed along but do not change English output. A numeral type other
		/// than cardinal or ordinal gives the bracketed digits.
		/// </summary>
		public override String NumeralNameFromValue(Int64 numeralValue, NumeralType numeralType, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers)
		{
			switch (numeralType)
			{
				case NumeralType.Cardinal:
					return CardinalStringFromNumber(numeralValue, numeralGender, numeralForm, suppressExtraNumbers);
				
				case NumeralType.Ordinal:
					return OrdinalNameFromValue(numeralValue, numeralGender, numeralForm, suppressExtraNumbers);
				
				default:
					return String.Format(_numberProvider, "[{0}]", numeralValue);
			}
		}

		public override WordForms NounFormFromNumeral(Int64 numeralValue, NumeralType numeralType, WordGender numeralGender, WordForms numeralForm)
		{
			// Only exactly 1 selects the singular. Zero, negative values and every other count
			// select the plural, and the numeral type is not checked, so ordinal 1 is also
			// singular.
			return (numeralValue == 1 ? WordForms.EN_Singular : WordForms.EN_Plural);
		}

		#endregion
	}
}
