namespace Privivio
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Text;

	using Privivio.Text;


	internal sealed class CommandLineLocalization_ruRU : CommandLineLocalization
	{
		/// <summary>
		/// Both helper methods below depend on this formatter, so every count in a message uses the
		/// same grammar rules.
		/// </summary>
		private readonly NumeralFormatter	_numeralFormatter	= NumeralFormatter.Create(1049);	// Russian
		private readonly CultureInfo		_cultureInfo		= CultureInfo.GetCultureInfo(1049);		// Russian


		/// <summary>
		/// Asks the formatter which case a noun takes after this cardinal value in the requested
		/// gender and case, then maps that case to a table index. Indexes 0 to 5 are the singular
		/// cases and 6 to 11 the plural ones, each group ordered subjective, genitive, dative,
		/// accusative, instrumental, prepositional. Any unlisted result falls back to 0, the
		/// singular subjective form.
		/// </summary>
		private int WordFormIndexFromNumeral(long value, WordGender gender, WordForms form)
		{
			switch (_numeralFormatter.NounFormFromNumeral(value, NumeralType.Cardinal, gender, form))
			{
				case WordForms.RU_SubjectiveCase: return 0;
				case WordForms.RU_GenitiveCase: return 1;
				case WordForms.RU_DativeCase: return 2;
				case WordForms.RU_AccusativeCase: return 3;
				case WordForms.RU_InstrumentalCase: return 4;
				case WordForms.RU_PrepositionalCase: return 5;
				case WordForms.RU_Plural_SubjectiveCase: return 6;
				case WordForms.RU_Plural_GenitiveCase: return 7;
				case WordForms.RU_Plural_DativeCase: return 8;
				case WordForms.RU_Plural_AccusativeCase: return 9;
				case WordForms.RU_Plural_InstrumentalCase: return 10;
				case WordForms.RU_Plural_PrepositionalCase: return 11;
				default: return 0;
			}
		}

		/// <summary>
		/// Spells the value out as a cardinal numeral in the given gender and case, with the
		/// formatter's final option set to false.
		/// </summary>
		private string NumeralNameFromValue(long value, WordGender gender, WordForms form)
		{
			return _numeralFormatter.NumeralNameFromValue(value, NumeralType.Cardinal, gender, form, false);
		}

		/// <summary>
		/// Noun phrase for counted occurrences of an argument, one entry per index that
		/// WordFormIndexFromNumeral returns. Inserting or removing an entry shifts every later case
		/// out of step.
		/// </summary>
		static readonly string[] ArgumentInstanceForms = new string[]
		{
			"вхождение аргумента",
			"вхождения аргумента",
			"вхождению аргумента",
            "вхождение аргумента",
            "вхождением аргумента",
            "вхождении аргумента",
			"вхождения аргумента",
			"вхождений аргумента",
			"вхождениям аргумента",
			"вхождения аргумента",
			"вхождениями аргумента",
			"вхождениях аргумента"
		};
		/// <summary>
		/// Word for "times", used after a count; it follows the same twelve-slot order.
		/// </summary>
		static readonly string[] TimeForms = new string[]
		{
			"раз",
			"раза",
			"разу",
			"раз",
			"разом",
			"разе",
			"разы",
			"раз",
			"разам",
			"разы",
			"разами",
			"разах"
		};
		/// <summary>
		/// Noun phrase for unnamed arguments in the same twelve-slot order, used both after the
		/// actual count and after the expected limit.
		/// </summary>
		static readonly string[] UnnamedArgumentForms = new string[]
		{
			"безымянный аргумент",
			"безымянных аргумента",
			"безымянному аргументу",
			"безымянный аргумент",
			"безымянным аргументом",
			"безымянном аргументе",
			"безымянные аргументы",
			"безымянных аргументов",
			"безымянным аргументам",
			"безымянные аргументы",
			"безымянными аргументами",
			"безымянных аргументах"
		};

		public override string HeadingUsage()
		{
			return "Использование:";
		}

		public override string HeadingParameters()
		{
			return "Параметры:";
		}

		public override string MessageNamedArgumentIsUnknown(string argumentName)
		{
			return string.Format(_cultureInfo, "Аргумент '{0}' не определён.", argumentName);
		}

		/// <summary>
		/// A count of zero gets a "not given" sentence with no count in it. Otherwise count is
		/// worded in the subjective case with the "times" word, and limit in the genitive after "не
		/// менее". Each noun lookup uses the same value, gender and case as its numeral, so they
		/// agree.
		/// </summary>
		public override string MessageNamedArgumentShortage(string argumentName, int count, int limit)
		{
			if (count == 0)
				return string.Format(
					_cultureInfo,
					"Аргумент '{0}' не указан. Ожидается не менее {1} {2}.",
					argumentName,
					NumeralNameFromValue(limit, WordGender.Masculine, WordForms.RU_GenitiveCase), ArgumentInstanceForms[WordFormIndexFromNumeral(limit, WordGender.Masculine, WordForms.RU_GenitiveCase)]);
			else
				return string.Format(
					_cultureInfo,
					"Аргумент '{0}' был указан {1} {2}. Ожидается не менее {3} {4}.",
					argumentName,
					NumeralNameFromValue(count, WordGender.Masculine, WordForms.RU_SubjectiveCase), TimeForms[WordFormIndexFromNumeral(count, WordGender.Masculine, WordForms.RU_SubjectiveCase)],
					NumeralNameFromValue(limit, WordGender.Masculine, WordForms.RU_GenitiveCase), ArgumentInstanceForms[WordFormIndexFromNumeral(limit, WordGender.Masculine, WordForms.RU_GenitiveCase)]
						);
		}

		/// <summary>
		/// Same layout as the non-zero shortage message but with "не более"; there is no separate
		/// wording for a zero count.
		/// </summary>
		public override string MessageNamedArgumentExcess(string argumentName, int count, int limit)
		{
			return string.Format(
				_cultureInfo,
				"Аргумент '{0}' был указан {1} {2}. Ожидается не более {3} {4}.",
				argumentName,
				NumeralNameFromValue(count, WordGender.Masculine, WordForms.RU_SubjectiveCase), TimeForms[WordFormIndexFromNumeral(count, WordGender.Masculine, WordForms.RU_SubjectiveCase)],
				NumeralNameFromValue(limit, WordGender.Masculine, WordForms.RU_GenitiveCase), ArgumentInstanceForms[WordFormIndexFromNumeral(limit, WordGender.Masculine, WordForms.RU_GenitiveCase)]
					);
		}

		/// <summary>
		/// The template leaves a parenthesis open after the first expected argument name; the loop
		/// below appends the rest. arguments[0] is read on both branches, so an empty array throws
		/// IndexOutOfRangeException. The verb is singular only when count is exactly 1.
		/// </summary>
		public override string MessageUnnamedArgumentShortage(int count, int limit, string[] arguments)
		{
			StringBuilder	buffer	 = new StringBuilder();
			
			if (count == 0)
				buffer.AppendFormat(
					_cultureInfo,
					"Не указаны безымянные аргументы. Ожидается не менее {0} {1} ({2}",
					NumeralNameFromValue(limit, WordGender.Masculine, WordForms.RU_GenitiveCase), UnnamedArgumentForms[WordFormIndexFromNumeral(limit, WordGender.Masculine, WordForms.RU_GenitiveCase)],
					arguments[0]
					);
			else
				buffer.AppendFormat(
					_cultureInfo,
					(count == 1) ? "Указан {0} {1}. Ожидается не менее {2} {3} ({4}" : "Указано {0} {1}. Ожидается не менее {2} {3} ({4}",
					NumeralNameFromValue(count, WordGender.Masculine, WordForms.RU_SubjectiveCase), UnnamedArgumentForms[WordFormIndexFromNumeral(count, WordGender.Masculine, WordForms.RU_SubjectiveCase)],
					NumeralNameFromValue(limit, WordGender.Masculine, WordForms.RU_GenitiveCase), UnnamedArgumentForms[WordFormIndexFromNumeral(limit, WordGender.Masculine, WordForms.RU_GenitiveCase)],
					arguments[0]
					);
			// Starts at 1 because the first name is already inside the template; each further name
			// is prefixed with a comma.
			for (int j = 1; j < arguments.Length; j ++)
					buffer.AppendFormat(_cultureInfo, ", {0}", arguments[j]);
			// Closes the parenthesis the template opened.
			buffer.Append(").");			
			return buffer.ToString();
		}

		/// <summary>
		/// A limit of zero means unnamed arguments were not allowed at all, so the message states
		/// no maximum. The verb form depends only on count being exactly 1, while the noun form
		/// comes from the formatter.
		/// </summary>
		public override string MessageUnnamedArgumentExcess(int count, int limit)
		{
			if (limit == 0)
				return string.Format(
					_cultureInfo,
					(count == 1) ? "Указан {0} {1}. Безымянные аргументы не ожидались." : "Указано {0} {1}. Безымянные аргументы не ожидались.",
					NumeralNameFromValue(count, WordGender.Masculine, WordForms.RU_SubjectiveCase), UnnamedArgumentForms[WordFormIndexFromNumeral(count, WordGender.Masculine, WordForms.RU_SubjectiveCase)]
						);
			else
				return string.Format(
					_cultureInfo,
					(count == 1) ? "Указан {0} {1}. Ожидается не более {2} {3}." : "Указано {0} {1}. Ожидается не более {2} {3}.",
					NumeralNameFromValue(count, WordGender.Masculine, WordForms.RU_SubjectiveCase), UnnamedArgumentForms[WordFormIndexFromNumeral(count, WordGender.Masculine, WordForms.RU_SubjectiveCase)],
					NumeralNameFromValue(limit, WordGender.Masculine, WordForms.RU_GenitiveCase), UnnamedArgumentForms[WordFormIndexFromNumeral(limit, WordGender.Masculine, WordForms.RU_GenitiveCase)]
						);
		}

		/// <summary>
		/// Quotes each missing parameter name and separates the names with commas. The wording is
		/// singular only for a one-element array. parameterNames[0] is read before the loop, so an
		/// empty array throws.
		/// </summary>
		public override string MessageParameterShortage(string argumentName, string[] parameterNames)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.AppendFormat(
				_cultureInfo,
				(parameterNames.Length == 1) ? "У аргумента '{0}' отсутствует параметр '{1}'" : "У аргумента '{0}' отсутствуют параметры '{1}'",
				argumentName,
				parameterNames[0]
				);
			for (int j = 1; j < parameterNames.Length; j ++)
				buffer.AppendFormat(_cultureInfo, ", '{0}'", parameterNames[j]);
			buffer.Append(".");
			return buffer.ToString();
		}

		/// <summary>
		/// For the eight built-in integer types, the phrase gives the type's own minimum and
		/// maximum in the Russian culture; for example, byte yields "от 0 до 255". Any other type
		/// is named by its full name. A null type throws ArgumentNullException before any
		/// comparison is made.
		/// </summary>
		public override string MessageParameterTypeIsInvalid(string argumentName, string parameterName, Type parameterType)
		{
			string typePhrase;
			if (parameterType == null)
				throw new ArgumentNullException("parameterType");
			if (parameterType == typeof(sbyte))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", sbyte.MinValue, sbyte.MaxValue);
			else if (parameterType == typeof(byte))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", byte.MinValue, byte.MaxValue);
			else if (parameterType == typeof(short))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", short.MinValue, short.MaxValue);
			else if (parameterType == typeof(ushort))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", ushort.MinValue, ushort.MaxValue);
			else if (parameterType == typeof(int))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", int.MinValue, int.MaxValue);
			else if (parameterType == typeof(uint))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", uint.MinValue, uint.MaxValue);
			else if (parameterType == typeof(long))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", long.MinValue, long.MaxValue);
			else if (parameterType == typeof(ulong))
				typePhrase = string.Format(_cultureInfo, "целым числом от {0} до {1}", ulong.MinValue, ulong.MaxValue);
			else
				typePhrase = string.Format(_cultureInfo, "приводимым к типу '{0}'", parameterType.FullName);
			// The template puts {1}, the parameter name, before {0}, the argument name, so the
			// format arguments can stay in signature order.
			return string.Format(
				_cultureInfo,
				"Параметр '{1}' аргумента '{0}' должен быть {2}",
				argumentName,
				parameterName,
				typePhrase
					);
		}

		/// <summary>
		/// Lets callers format values with the same Russian culture used in these messages.
		/// </summary>
		public override IFormatProvider FormatProvider
		{
			[DebuggerStepThrough()]
			get { return _cultureInfo; }
		}
	}
}
