/*
 * Supplies the text that command-line handling shows: headings, error messages and a format
 * provider, with one subclass per culture. A static table keyed by Windows locale ID is filled
 * once in the static constructor. Create returns the shared instance for a locale and falls back
 * to the English (United States) one for any ID not in the table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Privivio
{
	public abstract class CommandLineLocalization
	{
		/// <summary>
		/// Each ID maps to one instance, and Create hands out that same object every time, so any
		/// state a subclass keeps is seen by every caller.
		/// </summary>
		private static readonly Dictionary<int, CommandLineLocalization> _localizations = new Dictionary<int, CommandLineLocalization>();

		[SuppressMessage("Microsoft.Performance", "CA1810")]
		static CommandLineLocalization()
		{
			_localizations.Add(0x00000409, new CommandLineLocalization_enUS()); // English(United States)
			_localizations.Add(0x00000419, new CommandLineLocalization_ruRU()); // Russian(Russia)
			_localizations.Add(0x00000809, new CommandLineLocalization_enGB()); // English(United Kingdom)
		}

		public abstract string HeadingUsage();

		public abstract string HeadingParameters();

		public abstract string MessageNamedArgumentIsUnknown(string argumentName);

		public abstract string MessageNamedArgumentShortage(string argumentName, int count, int limit);

		public abstract string MessageNamedArgumentExcess(string argumentName, int count, int limit);

		public abstract string MessageUnnamedArgumentShortage(int count, int limit, string[] arguments);

		public abstract string MessageUnnamedArgumentExcess(int count, int limit);

		public abstract string MessageParameterShortage(string argumentName, string[] parameterNames);

		public abstract string MessageParameterTypeIsInvalid(string argumentName, string parameterName, Type parameterType);

		public abstract IFormatProvider FormatProvider { get; }

		public static CommandLineLocalization Create(int localeID)
		{
			CommandLineLocalization localization;

			if (_localizations.TryGetValue(localeID, out localization))
			{
				return localization;
			}

			// An ID that is not in the table, such as 0x0C09, lands here; this lookup works only
			// because the static constructor added 0x0409.
			return _localizations[0x00000409];
		}
	}
}
