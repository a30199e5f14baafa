/*
 * Checks that NumeralFormatter.Create picks a formatter by locale ID. It also checks that
 * NumeralNameFromValue spells a number out as cardinal or ordinal words, with Russian gender and
 * case, and that NounFormFromNumeral picks the form a counted noun takes. Every row builds a fresh
 * formatter, so rows share no state.
 */
using Privivio.Text;
using Xunit;

namespace Privivio.Tests
{
	public class NumeralFormatterTests
	{
		/// <summary>
		/// English rows show that "and" goes inside a hundreds group ("three hundred and forty
		/// five") but not after a scale word ("one million five"). Ordinals change only the final
		/// word, so 1021 becomes "one thousand twenty first" and 300 becomes "three hundredth".
		/// Locale 2057 spells like 1033, and locale 9999 is still expected to give English words.
		/// </summary>
		[Theory]
		[InlineData(1033, 0, NumeralType.Cardinal, "zero")]
		[InlineData(1033, 1000005, NumeralType.Cardinal, "one million five")]
		[InlineData(1033, 345, NumeralType.Cardinal, "three hundred and forty five")]
		[InlineData(2057, 2000000000012, NumeralType.Cardinal, "twelve")]
		[InlineData(1033, 21, NumeralType.Ordinal, "twenty first")]
		[InlineData(1033, 1021, NumeralType.Ordinal, "one thousand twenty first")]
		[InlineData(1033, 300, NumeralType.Ordinal, "three hundredth")]
		[InlineData(2057, 5000000, NumeralType.Ordinal, "five millionth")]
		[InlineData(9999, 12, NumeralType.Cardinal, "twelve")]
		public void EnglishNumerals(int localeID, long value, NumeralType type, string expected)
		{
			// Neuter gender, EN_Default and no suppression are passed for every English row, so
			// gender and case play no part here.
			Assert.Equal(expected, NumeralFormatter.Create(localeID).NumeralNameFromValue(value, type, WordGender.Neuter, WordForms.EN_Default, false));
		}

		/// <summary>
		/// Although masculine is asked, 1234 starts with "одна тысяча" because the thousand word
		/// keeps its own gender, and true as the last argument drops that leading word. In the
		/// animate accusative, 3 gives "трёх" and 21 gives "двадцать одного", yet 23 stays
		/// "двадцать три". Round ordinals fuse into one word, as 2000 gives "двухтысячный". In
		/// 1005000000 only the last non-zero group fuses, leaving "один миллиард" apart.
		/// </summary>
		[Theory]
		[InlineData(21, NumeralType.Cardinal, WordGender.Feminine, WordForms.RU_SubjectiveCase, false, "двадцать одна")]
		[InlineData(2, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_GenitiveCase, false, "двух")]
		[InlineData(1234, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_SubjectiveCase, false, "одна тысяча двести тридцать четыре")]
		[InlineData(1234, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_SubjectiveCase, true, "тысяча двести тридцать четыре")]
		[InlineData(300, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_InstrumentalCase, false, "тремястами")]
		[InlineData(2000000, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_GenitiveCase, false, "двух миллионов")]
		[InlineData(5001001, NumeralType.Cardinal, WordGender.Neuter, WordForms.RU_SubjectiveCase, false, "пять миллионов одна тысяча одно")]
		[InlineData(1000, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_AccusativeCase, false, "одну тысячу")]
		[InlineData(21, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_Animate_AccusativeCase, false, "двадцать одного")]
		[InlineData(3, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_Animate_AccusativeCase, false, "трёх")]
		[InlineData(23, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_Animate_AccusativeCase, false, "двадцать три")]
		[InlineData(0, NumeralType.Cardinal, WordGender.Masculine, WordForms.RU_DativeCase, false, "нолю")]
		[InlineData(3, NumeralType.Ordinal, WordGender.Feminine, WordForms.RU_SubjectiveCase, false, "третья")]
		[InlineData(40, NumeralType.Ordinal, WordGender.Masculine, WordForms.RU_GenitiveCase, false, "сорокового")]
		[InlineData(1021, NumeralType.Ordinal, WordGender.Neuter, WordForms.RU_PrepositionalCase, true, "тысяча двадцать первом")]
		[InlineData(2000, NumeralType.Ordinal, WordGender.Masculine, WordForms.RU_SubjectiveCase, false, "двухтысячный")]
		[InlineData(1000, NumeralType.Ordinal, WordGender.Feminine, WordForms.RU_SubjectiveCase, false, "тысячная")]
		[InlineData(1005000000, NumeralType.Ordinal, WordGender.Masculine, WordForms.RU_SubjectiveCase, false, "один миллиард пятимиллионный")]
		[InlineData(190000, NumeralType.Ordinal, WordGender.Masculine, WordForms.RU_SubjectiveCase, false, "стодевяностотысячный")]
		[InlineData(100000, NumeralType.Ordinal, WordGender.Masculine, WordForms.RU_Plural_InstrumentalCase, false, "стотысячными")]
		[InlineData(300, NumeralType.Ordinal, WordGender.Masculine, WordForms.RU_SubjectiveCase, false, "трёхсотый")]
		public void RussianNumerals(long value, NumeralType type, WordGender gender, WordForms form, bool suppress, string expected)
		{
			// Every Russian row uses locale 1049, so only value, type, gender, case and the
			// suppression flag vary.
			Assert.Equal(expected, NumeralFormatter.Create(1049).NumeralNameFromValue(value, type, gender, form, suppress));
		}

		/// <summary>
		/// In English, 1 takes the singular and 2 the plural. In Russian, 1 and 101 keep the given
		/// case, 3 in the subjective gives the genitive singular and 12 the genitive plural. With
		/// the animate accusative, 2 gives the plural accusative but 22 the genitive singular, and
		/// 2000 gives the genitive plural even in the instrumental.
		/// </summary>
		[Theory]
		[InlineData(1033, 1, WordForms.RU_SubjectiveCase, WordForms.EN_Singular)]
		[InlineData(1033, 2, WordForms.RU_SubjectiveCase, WordForms.EN_Plural)]
		[InlineData(1049, 1, WordForms.RU_SubjectiveCase, WordForms.RU_SubjectiveCase)]
		[InlineData(1049, 3, WordForms.RU_SubjectiveCase, WordForms.RU_GenitiveCase)]
		[InlineData(1049, 12, WordForms.RU_SubjectiveCase, WordForms.RU_Plural_GenitiveCase)]
		[InlineData(1049, 101, WordForms.RU_AccusativeCase, WordForms.RU_AccusativeCase)]
		[InlineData(1049, 1, WordForms.RU_GenitiveCase, WordForms.RU_GenitiveCase)]
		[InlineData(1049, 2, WordForms.RU_GenitiveCase, WordForms.RU_Plural_GenitiveCase)]
		[InlineData(1049, 2, WordForms.RU_Animate_AccusativeCase, WordForms.RU_Plural_AccusativeCase)]
		[InlineData(1049, 22, WordForms.RU_Animate_AccusativeCase, WordForms.RU_GenitiveCase)]
		[InlineData(1049, 2000, WordForms.RU_InstrumentalCase, WordForms.RU_Plural_GenitiveCase)]
		public void NounFormFromNumeral(int localeID, long value, WordForms form, WordForms expected)
		{
			// Cardinal type and masculine gender are fixed, so only locale, value and the
			// requested case steer the chosen noun form.
			Assert.Equal(expected, NumeralFormatter.Create(localeID).NounFormFromNumeral(value, NumeralType.Cardinal, WordGender.Masculine, form));
		}
	}
}
