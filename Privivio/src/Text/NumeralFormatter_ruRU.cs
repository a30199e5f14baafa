using System;
using System.Collections.Generic;
using System.Globalization;

namespace Privivio.Text
{
	/// <summary>Provides the Russian implementation for <see cref="Privivio.Text.NumeralFormatter"/>.</summary>
	/// <remarks>
	/// Every word table lists six case forms separated by spaces, in the order of the
	/// <see cref="WordForms"/> cases: nominative, genitive, dative, accusative, instrumental,
	/// prepositional.
	/// </remarks>
	internal sealed class NumeralFormatter_ruRU : NumeralFormatter
	{
		/// <summary>Cardinals 0 to 19; 1 and 2 hold the masculine forms.</summary>
		private static readonly String[][] _ones = Split(
			"ноль ноля нолю ноль нолём ноле",
			"один одного одному один одним одном",
			"два двух двум два двумя двух",
			"три трёх трём три тремя трёх",
			"четыре четырёх четырём четыре четырьмя четырёх",
			"пять пяти пяти пять пятью пяти",
			"шесть шести шести шесть шестью шести",
			"семь семи семи семь семью семи",
			"восемь восьми восьми восемь восемью восьми",
			"девять девяти девяти девять девятью девяти",
			"десять десяти десяти десять десятью десяти",
			"одиннадцать одиннадцати одиннадцати одиннадцать одиннадцатью одиннадцати",
			"двенадцать двенадцати двенадцати двенадцать двенадцатью двенадцати",
			"тринадцать тринадцати тринадцати тринадцать тринадцатью тринадцати",
			"четырнадцать четырнадцати четырнадцати четырнадцать четырнадцатью четырнадцати",
			"пятнадцать пятнадцати пятнадцати пятнадцать пятнадцатью пятнадцати",
			"шестнадцать шестнадцати шестнадцати шестнадцать шестнадцатью шестнадцати",
			"семнадцать семнадцати семнадцати семнадцать семнадцатью семнадцати",
			"восемнадцать восемнадцати восемнадцати восемнадцать восемнадцатью восемнадцати",
			"девятнадцать девятнадцати девятнадцати девятнадцать девятнадцатью девятнадцати");

		private static readonly String[] _oneFeminine = Split("одна одной одной одну одной одной")[0];
		private static readonly String[] _oneNeuter = Split("одно одного одному одно одним одном")[0];
		private static readonly String[] _twoFeminine = Split("две двух двум две двумя двух")[0];

		/// <summary>Cardinals 20 to 90, indexed by the tens digit.</summary>
		private static readonly String[][] _tens = Split(
			"", "",
			"двадцать двадцати двадцати двадцать двадцатью двадцати",
			"тридцать тридцати тридцати тридцать тридцатью тридцати",
			"сорок сорока сорока сорок сорока сорока",
			"пятьдесят пятидесяти пятидесяти пятьдесят пятьюдесятью пятидесяти",
			"шестьдесят шестидесяти шестидесяти шестьдесят шестьюдесятью шестидесяти",
			"семьдесят семидесяти семидесяти семьдесят семьюдесятью семидесяти",
			"восемьдесят восьмидесяти восьмидесяти восемьдесят восемьюдесятью восьмидесяти",
			"девяносто девяноста девяноста девяносто девяноста девяноста");

		/// <summary>Cardinals 100 to 900, indexed by the hundreds digit.</summary>
		private static readonly String[][] _hundreds = Split(
			"",
			"сто ста ста сто ста ста",
			"двести двухсот двумстам двести двумястами двухстах",
			"триста трёхсот трёмстам триста тремястами трёхстах",
			"четыреста четырёхсот четырёмстам четыреста четырьмястами четырёхстах",
			"пятьсот пятисот пятистам пятьсот пятьюстами пятистах",
			"шестьсот шестисот шестистам шестьсот шестьюстами шестистах",
			"семьсот семисот семистам семьсот семьюстами семистах",
			"восемьсот восьмисот восьмистам восемьсот восемьюстами восьмистах",
			"девятьсот девятисот девятистам девятьсот девятьюстами девятистах");

		/// <summary>Group nouns by group index (1 thousand, 2 million, 3 billion): singular, then plural.</summary>
		private static readonly String[][] _groupSingular = Split(
			"",
			"тысяча тысячи тысяче тысячу тысячей тысяче",
			"миллион миллиона миллиону миллион миллионом миллионе",
			"миллиард миллиарда миллиарду миллиард миллиардом миллиарде");

		private static readonly String[][] _groupPlural = Split(
			"",
			"тысячи тысяч тысячам тысячи тысячами тысячах",
			"миллионы миллионов миллионам миллионы миллионами миллионах",
			"миллиарды миллиардов миллиардам миллиарды миллиардами миллиардах");

		/// <summary>Ordinals in the masculine nominative; the ending tells the declension.</summary>
		private static readonly String[] _ordinalOnes =
		{
			"нулевой", "первый", "второй", "третий", "четвёртый", "пятый", "шестой", "седьмой", "восьмой", "девятый",
			"десятый", "одиннадцатый", "двенадцатый", "тринадцатый", "четырнадцатый", "пятнадцатый", "шестнадцатый",
			"семнадцатый", "восемнадцатый", "девятнадцатый",
		};

		private static readonly String[] _ordinalTens =
		{
			"", "", "двадцатый", "тридцатый", "сороковой", "пятидесятый", "шестидесятый", "семидесятый", "восьмидесятый", "девяностый",
		};

		private static readonly String[] _ordinalHundreds =
		{
			"", "сотый", "двухсотый", "трёхсотый", "четырёхсотый", "пятисотый", "шестисотый", "семисотый", "восьмисотый", "девятисотый",
		};

		private static readonly String[] _ordinalGroups = { "", "тысячный", "миллионный", "миллиардный" };

		/// <summary>Adjective endings by masculine, feminine, neuter and plural; the masculine
		/// nominative and accusative keep the word's own ending.</summary>
		private static readonly String[][] _hardEndings = Split(
			"ый ого ому ый ым ом",
			"ая ой ой ую ой ой",
			"ое ого ому ое ым ом",
			"ые ых ым ые ыми ых");

		private static readonly String[][] _softEndings = Split(
			"ий ьего ьему ий ьим ьем",
			"ья ьей ьей ью ьей ьей",
			"ье ьего ьему ье ьим ьем",
			"ьи ьих ьим ьи ьими ьих");

		private const Int32 Nominative = 0;
		private const Int32 Genitive = 1;
		private const Int32 Accusative = 3;

		private readonly IFormatProvider _numberProvider = CultureInfo.GetCultureInfo(1049).NumberFormat;

		private static String[][] Split(params String[] lines)
		{
			String[][] result = new String[lines.Length][];
			for (Int32 i = 0; i < lines.Length; i++)
			{
				result[i] = lines[i].Split(' ');
			}
			return result;
		}

		/// <summary>Gets the case index 0 to 5 of the form; anything else counts as nominative.</summary>
		private static Int32 CaseIndex(WordForms numeralForm)
		{
			Int32 caseNumber = (Int32)(numeralForm & WordForms.RU_Case_Mask);
			return (caseNumber >= 1 && caseNumber <= 6) ? caseNumber - 1 : Nominative;
		}

		/// <summary>Gets the case form of a cardinal from 1 to 19 in the given gender.</summary>
		private static String OneForm(Int64 value, WordGender gender, Int32 caseIndex)
		{
			if (value == 1 && gender == WordGender.Feminine)
			{
				return _oneFeminine[caseIndex];
			}
			if (value == 1 && gender == WordGender.Neuter)
			{
				return _oneNeuter[caseIndex];
			}
			if (value == 2 && gender == WordGender.Feminine)
			{
				return _twoFeminine[caseIndex];
			}
			return _ones[value][caseIndex];
		}

		/// <summary>
		/// Spells a group of 1 to 999 as cardinal words in one case. The animate accusative takes
		/// the genitive for a final один/одно, and for два, три, четыре standing alone.
		/// </summary>
		private static void AddCardinalGroup(List<String> words, Int64 group, WordGender gender, Int32 caseIndex, Boolean isAnimate)
		{
			Int64 hundreds = group / 100;
			Int64 rest = group % 100;
			if (hundreds > 0)
			{
				words.Add(_hundreds[hundreds][caseIndex]);
			}
			if (rest >= 20)
			{
				words.Add(_tens[rest / 10][caseIndex]);
				rest %= 10;
			}
			if (rest > 0)
			{
				Int32 unitCase = caseIndex;
				if (isAnimate && caseIndex == Accusative
					&& ((rest == 1 && gender != WordGender.Feminine) || (group == rest && rest >= 2 && rest <= 4)))
				{
					unitCase = Genitive;
				}
				words.Add(OneForm(rest, gender, unitCase));
			}
		}

		/// <summary>Declines an ordinal given in the masculine nominative, like an adjective.</summary>
		private static String OrdinalForm(String masculine, WordGender gender, Int32 caseIndex, Boolean isPlural)
		{
			String ending = masculine.Substring(masculine.Length - 2);
			Int32 row = isPlural ? 3 : (Int32)gender;
			if (row == 0 && (caseIndex == Nominative || caseIndex == Accusative))
			{
				return masculine;
			}
			String[][] endings = (ending == "ий") ? _softEndings : _hardEndings;
			return masculine.Substring(0, masculine.Length - 2) + endings[row][caseIndex];
		}

		/// <summary>Gets the gender that the count of a group takes: тысяча is feminine, миллион and миллиард masculine.</summary>
		private static WordGender GroupGender(Int32 groupIndex, WordGender numeralGender)
		{
			switch (groupIndex)
			{
				case 0: return numeralGender;
				case 1: return WordGender.Feminine;
				default: return WordGender.Masculine;
			}
		}

		/// <summary>Spells the cardinal groups above <paramref name="lowestGroup"/>, each count with its group noun.</summary>
		private void AddCardinalGroups(List<String> words, Int64[] groups, Int32 lowestGroup, WordGender numeralGender, Int32 caseIndex, Boolean isAnimate, ref Boolean suppressExtraNumbers)
		{
			for (Int32 index = 3; index >= lowestGroup; index--)
			{
				if (groups[index] == 0)
				{
					continue;
				}
				// The highest group's "один"/"одна" is left out before its noun when asked for.
				if (!(suppressExtraNumbers && index > 0 && groups[index] == 1))
				{
					AddCardinalGroup(words, groups[index], GroupGender(index, numeralGender), caseIndex, isAnimate && index == 0);
				}
				suppressExtraNumbers = false;
				if (index > 0)
				{
					WordForms nounForm = NounFormFromNumeral(groups[index], NumeralType.Cardinal, GroupGender(index, numeralGender), (WordForms)(caseIndex + 1));
					String[][] nouns = ((nounForm & WordForms.Unused5) != 0) ? _groupPlural : _groupSingular;
					words.Add(nouns[index][CaseIndex(nounForm)]);
				}
			}
		}

		private String CardinalStringFromNumber(Int64 numeralValue, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers)
		{
			Int64[] groups = SplitGroups(numeralValue);
			Int32 caseIndex = CaseIndex(numeralForm);
			if (numeralValue % 1000000000000 == 0)
			{
				return _ones[0][caseIndex];
			}
			List<String> words = new List<String>();
			AddCardinalGroups(words, groups, 0, numeralGender, caseIndex, (numeralForm & WordForms.Unused5) != 0, ref suppressExtraNumbers);
			return String.Join(" ", words);
		}

		/// <summary>
		/// Only the last word is ordinal. A round thousand, million or billion joins the genitive
		/// of its count to the ordinal noun: двухтысячный, стотысячный, тысячный.
		/// </summary>
		private String OrdinalStringFromNumber(Int64 numeralValue, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers)
		{
			Int64[] groups = SplitGroups(numeralValue);
			Int32 caseIndex = CaseIndex(numeralForm);
			Boolean isPlural = (numeralForm & WordForms.Unused5) != 0;
			Int32 lowestGroup = 0;
			while (lowestGroup < 3 && groups[lowestGroup] == 0)
			{
				lowestGroup++;
			}
			if (groups[lowestGroup] == 0)
			{
				return OrdinalForm(_ordinalOnes[0], numeralGender, caseIndex, isPlural);
			}

			List<String> words = new List<String>();
			AddCardinalGroups(words, groups, lowestGroup + 1, WordGender.Masculine, Nominative, false, ref suppressExtraNumbers);
			Int64 group = groups[lowestGroup];
			String ordinal;
			if (lowestGroup > 0)
			{
				List<String> countWords = new List<String>();
				if (group != 1)
				{
					AddCardinalGroup(countWords, group, WordGender.Neuter, Genitive, false);
				}
				// In a compound the genitive "одного" becomes "одно", "ста" "сто" and "девяноста" "девяносто".
				for (Int32 i = 0; i < countWords.Count; i++)
				{
					countWords[i] = (countWords[i] == "одного") ? "одно" : (countWords[i] == "ста") ? "сто" : (countWords[i] == "девяноста") ? "девяносто" : countWords[i];
				}
				ordinal = String.Concat(countWords) + _ordinalGroups[lowestGroup];
			}
			else
			{
				Int64 hundreds = group / 100;
				Int64 rest = group % 100;
				if (rest == 0)
				{
					ordinal = _ordinalHundreds[hundreds];
				}
				else
				{
					if (hundreds > 0)
					{
						words.Add(_hundreds[hundreds][Nominative]);
					}
					if (rest < 20)
					{
						ordinal = _ordinalOnes[rest];
					}
					else if (rest % 10 == 0)
					{
						ordinal = _ordinalTens[rest / 10];
					}
					else
					{
						words.Add(_tens[rest / 10][Nominative]);
						ordinal = _ordinalOnes[rest % 10];
					}
				}
			}
			words.Add(OrdinalForm(ordinal, numeralGender, caseIndex, isPlural));
			return String.Join(" ", words);
		}

		/// <summary>Splits the lowest twelve digits into units, thousands, millions and billions.</summary>
		private static Int64[] SplitGroups(Int64 numeralValue)
		{
			return new Int64[]
			{
				numeralValue % 1000,
				(numeralValue / 1000) % 1000,
				(numeralValue / 1000000) % 1000,
				(numeralValue / 1000000000) % 1000,
			};
		}

		#region NumeralFormatter Members

		public override String NumeralNameFromValue(Int64 numeralValue, NumeralType numeralType, WordGender numeralGender, WordForms numeralForm, Boolean suppressExtraNumbers)
		{
			// Negative values have no words, as in English: they come back as bracketed digits.
			if (numeralValue < 0)
			{
				return String.Format(_numberProvider, "[{0}]", numeralValue);
			}
			switch (numeralType)
			{
				case NumeralType.Cardinal:
					return CardinalStringFromNumber(numeralValue, numeralGender, numeralForm, suppressExtraNumbers);

				case NumeralType.Ordinal:
					return OrdinalStringFromNumber(numeralValue, numeralGender, numeralForm, suppressExtraNumbers);

				default:
					return String.Format(_numberProvider, "[{0}]", numeralValue);
			}
		}

		/// <summary>
		/// In the nominative and the inanimate accusative 1, 21, 101 … take the singular of that
		/// case, 2 to 4 (not 12 to 14) the genitive singular and the rest the genitive plural. In
		/// the other cases 1, 21 … take the singular of that case and the rest its plural. The
		/// animate accusative reads a compound ending in 2 to 4 as the nominative does. After a
		/// round thousand, million or billion the noun is always in the genitive plural. After an
		/// ordinal the noun takes the ordinal's own case and number.
		/// </summary>
		public override WordForms NounFormFromNumeral(Int64 numeralValue, NumeralType numeralType, WordGender numeralGender, WordForms numeralForm)
		{
			WordForms caseForm = (WordForms)(CaseIndex(numeralForm) + 1);
			if (numeralType == NumeralType.Ordinal)
			{
				return caseForm | (numeralForm & WordForms.Unused5);
			}
			Int64 lastTwo = Math.Abs(numeralValue % 100);
			Int64 last = lastTwo % 10;
			Boolean isSingular = last == 1 && lastTwo != 11;
			Boolean isFew = last >= 2 && last <= 4 && (lastTwo < 12 || lastTwo > 14);
			Boolean isDirect = caseForm == WordForms.RU_SubjectiveCase
				|| (caseForm == WordForms.RU_AccusativeCase && ((numeralForm & WordForms.Unused5) == 0 || (isFew && Math.Abs(numeralValue % 1000) != last)));
			if (numeralValue != 0 && numeralValue % 1000 == 0)
			{
				return WordForms.RU_Plural_GenitiveCase;
			}
			if (isSingular)
			{
				return caseForm;
			}
			if (isDirect)
			{
				return isFew ? WordForms.RU_GenitiveCase : WordForms.RU_Plural_GenitiveCase;
			}
			return WordForms.Unused5 | caseForm;
		}

		#endregion
	}
}
