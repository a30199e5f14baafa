/*
 * Reads a locale id, an ordinal switch and the numbers from the command line, picks a numeral
 * formatter for the locale and prints each number with its words.
 */
using System;
using System.Collections.Generic;
using Privivio;
using Privivio.Text;

// Spells numbers as words: Privivio.Example [-locale id] [-ordinal] number...
public static class Program
{
	public static int Main(string[] args)
	{
		CommandLine commandLine = new CommandLine(args, 1);
		commandLine.AddNamed("locale", "Locale id of the words: 1033, 2057 or 1049.", false, new CommandLineParameterDescriptor("id", typeof(int)));
		commandLine.AddNamed("ordinal", "Spell ordinals instead of cardinals.");
		commandLine.AddUnnamed("number", "A number to spell; more may follow.");
		// Unnamed arguments are matched to values in registration order, so these four extra slots
		// let up to five numbers be given.
		for (int i = 1; i < 5; i++)
		{
			commandLine.AddUnnamed("number", null);
		}

		if (!commandLine.Parse())
		{
			return 1;
		}

		object localeID = commandLine.GetNamedValueParameter("locale");
		// Without -locale the formatter falls back to 1033.
		NumeralFormatter formatter = NumeralFormatter.Create(localeID == null ? 1033 : (int)localeID);
		NumeralType type = commandLine.GetNamedValueAction("ordinal", false) ? NumeralType.Ordinal : NumeralType.Cardinal;
		IList<CommandLineUnnamedArgument> numbers = commandLine.GetUnnamedValues();

		foreach (CommandLineUnnamedArgument number in numbers)
		{
			long value;
			// The first value that is not a number stops the run with exit code 1, after the
			// earlier numbers have already been printed.
			if (!long.TryParse(number.Value, out value))
			{
				Console.Error.WriteLine("Not a number: " + number.Value);
				return 1;
			}
			// Gender and case are fixed to masculine nominative; the Russian formatter reads both.
			Console.WriteLine("{0}: {1}", value, formatter.NumeralNameFromValue(value, type, WordGender.Masculine, WordForms.RU_SubjectiveCase, false));
		}
		return 0;
	}
}
