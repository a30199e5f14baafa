/*
 * Tests the command-line parser. Each test builds a CommandLine from a locale ID, an argument
 * array and a minimum count of unnamed arguments, and registers named switches and unnamed
 * arguments. It then calls Parse while Console.Error is redirected, so the error and help text it
 * writes can be asserted. Create gives every test the same set of switches, so the tests differ
 * only in their input. Messages are checked for three locale IDs: two give English text and one
 * gives Russian, whose word endings change with the count.
 */
using System;
using System.IO;
using Privivio;
using Xunit;

namespace Privivio.Tests
{
	// Console.Error is process-wide, so every test that parses a command line lives in this class.
	public class CommandLineTests
	{
		/// <summary>
		/// Registers the same switches for every test. v has only a description. color and req take
		/// a flag, and req is the one reported as not specified when absent. n takes one int
		/// parameter and may appear 0 to 3 times. x has a null description, and x given twice is
		/// reported as too many. input and output are the unnamed arguments.
		/// </summary>
		private static CommandLine Create(int localeID, int minUnnamed, params string[] args)
		{
			// The constructor takes the arguments before the minimum unnamed count. Create puts
			// args last so it can be a params array.
			CommandLine commandLine = new CommandLine(localeID, args, minUnnamed);
			commandLine.AddNamed("v", "Verbose output.");
			commandLine.AddNamed("color", "Colour the output.", false);
			commandLine.AddNamed("req", "A required switch.", true);
			commandLine.AddNamed("n", "A count.", 0, 3, new CommandLineParameterDescriptor("value", typeof(int)));
			commandLine.AddNamed("x", null);
			commandLine.AddUnnamed("input", "The input file.");
			commandLine.AddUnnamed("output", "The output file.");
			return commandLine;
		}

		/// <summary>
		/// Runs action with Console.Error pointed at a StringWriter and returns what was written.
		/// The finally restores the previous writer even if the action throws, so a failing Parse
		/// doesn't leave later tests writing into this buffer.
		/// </summary>
		private static string Capture(Func<bool> action, out bool result)
		{
			TextWriter error = Console.Error;
			StringWriter writer = new StringWriter();
			Console.SetError(writer);
			try
			{
				result = action();
			}
			finally
			{
				Console.SetError(error);
			}
			return writer.ToString();
		}

		[Fact]
		public void ParseReturnsWhatWasGiven()
		{
			// -n and /n both take the next token as their int parameter. --color turns color off
			// and -+x turns x on. -out comes after the unnamed in.txt, so it is kept as the second
			// unnamed value instead of being rejected as an unknown switch like -zzz below.
			CommandLine commandLine = Create(1033, 1, "-req", "-n", "5", "/n", "7", "--color", "-+x", "in.txt", "-out");
			bool result;
			string output = Capture(commandLine.Parse, out result);

			Assert.True(result, output);
			Assert.Equal("", output);
			Assert.True(commandLine.GetNamedValue("req").Action);
			Assert.Equal(2, commandLine.GetNamedValues("n").Count);
			// With two instances of n, the single-value getter returns the first instance's
			// parameter, 5.
			Assert.Equal(5, commandLine.GetNamedValueParameter("n"));
			Assert.Equal(7, commandLine.GetNamedValues("n")[1].ParameterValues[0]);
			Assert.False(commandLine.GetNamedValueAction("color", true));
			Assert.True(commandLine.GetNamedValueAction("x", false));
			// v was not given, so the action getter returns the supplied default, and the value
			// list and parameter are null rather than empty.
			Assert.True(commandLine.GetNamedValueAction("v", true));
			Assert.Null(commandLine.GetNamedValues("v"));
			Assert.Null(commandLine.GetNamedValueParameter("v"));
			// GetUnnamedValues is copied to an array so the test can compare just the Value
			// strings, in order.
			Assert.Equal(new[] { "in.txt", "-out" }, Array.ConvertAll(new System.Collections.Generic.List<CommandLineUnnamedArgument>(commandLine.GetUnnamedValues()).ToArray(), a => a.Value));
		}

		[Fact]
		public void EmptyCommandLineIsValidOnlyWithoutMandatoryArguments()
		{
			bool result;
			// No unnamed arguments are registered and nothing is required, so Parse succeeds.
			// GetUnnamedValues then returns null, not an empty sequence.
			CommandLine optional = new CommandLine(new string[0]);
			optional.AddNamed("v", "Verbose output.");
			Capture(optional.Parse, out result);
			Assert.True(result);
			Assert.Null(optional.GetUnnamedValues());

			// With no arguments, Create's required req switch is missing, so Parse fails and
			// prints the usage text.
			string output = Capture(Create(1033, 0).Parse, out result);
			Assert.False(result);
			Assert.Contains("Usage:", output);
		}

		/// <summary>
		/// The second column is the minimum unnamed count. A non-number and 99999999999, which
		/// exceeds the Int32 range, fail with the same message naming the Int32 bounds. Shortfalls
		/// of unnamed arguments list the registered names in brackets.
		/// </summary>
		[Theory]
		[InlineData(1033, 1, new[] { "-req", "-zzz" }, "Argument 'zzz' is unknown.")]
		[InlineData(1033, 1, new[] { "-req", "-n" }, "Argument 'n' is missing parameter 'value'.")]
		[InlineData(1033, 1, new[] { "-req", "-n", "abc" }, "Parameter 'value' of argument 'n' must be integer from -2147483648 to 2147483647")]
		[InlineData(1033, 1, new[] { "-req", "-n", "99999999999" }, "Parameter 'value' of argument 'n' must be integer from -2147483648 to 2147483647")]
		[InlineData(1033, 1, new[] { "a" }, "Argument 'req' was not specified. At least one argument instance expected.")]
		[InlineData(1033, 1, new[] { "-req", "-x", "-x", "a" }, "Argument 'x' was specified two times. At most one argument instance expected.")]
		[InlineData(1033, 2, new[] { "-req", "a" }, "One unnamed argument was specified. At least two unnamed arguments were expected (input, output).")]
		[InlineData(1033, 1, new[] { "-req", "a", "b", "c" }, "Three unnamed arguments were specified. At most two unnamed arguments were expected.")]
		[InlineData(2057, 1, new[] { "-req", "-n", "1", "-n", "2", "-n", "3", "-n", "4", "a" }, "Argument 'n' was specified four times. At most three argument instances expected.")]
		[InlineData(2057, 1, new[] { "-req" }, "No unnamed argument was specified. At least one unnamed argument was expected (input, output).")]
		[InlineData(1049, 1, new[] { "-req", "-zzz" }, "Аргумент 'zzz' не определён.")]
		[InlineData(1049, 1, new[] { "-req", "-n" }, "У аргумента 'n' отсутствует параметр 'value'.")]
		[InlineData(1049, 1, new[] { "-req", "-n", "abc" }, "Параметр 'value' аргумента 'n' должен быть целым числом от -2147483648 до 2147483647")]
		[InlineData(1049, 1, new[] { "a" }, "Аргумент 'req' не указан. Ожидается не менее одного вхождения аргумента.")]
		[InlineData(1049, 1, new[] { "-req", "-x", "-x", "a" }, "Аргумент 'x' был указан два раза. Ожидается не более одного вхождения аргумента.")]
		[InlineData(1049, 1, new[] { "-req", "-n", "1", "-n", "2", "-n", "3", "-n", "4", "-n", "5", "a" }, "Аргумент 'n' был указан пять раз. Ожидается не более трёх вхождений аргумента.")]
		[InlineData(1049, 2, new[] { "-req", "a" }, "Указан один безымянный аргумент. Ожидается не менее двух безымянных аргументов (input, output).")]
		[InlineData(1049, 1, new[] { "-req", "a", "b", "c" }, "Указано три безымянных аргумента. Ожидается не более двух безымянных аргументов.")]
		[InlineData(1049, 2, new[] { "-req" }, "Не указаны безымянные аргументы. Ожидается не менее двух безымянных аргументов (input, output).")]
		public void WrongCommandLinePrintsMessageAndHelp(int localeID, int minUnnamed, string[] args, string message)
		{
			bool result;
			string output = Capture(Create(localeID, minUnnamed, args).Parse, out result);

			Assert.False(result);
			Assert.Contains(message, output);
			// Every failure also prints help, and its headings are localized like the message.
			Assert.Contains(localeID == 1049 ? "Использование:" : "Usage:", output);
			Assert.Contains(localeID == 1049 ? "Параметры:" : "Parameters:", output);
		}

		[Fact]
		public void RussianMessagesAgreeWithTheirCount()
		{
			bool result;
			CommandLine commandLine = new CommandLine(1049, new[] { "-size" }, 0);
			// size declares two int parameters and gets none, so the Russian message uses the
			// plural form and lists both names.
			commandLine.AddNamed("size", null, false, new CommandLineParameterDescriptor("w", typeof(int)), new CommandLineParameterDescriptor("h", typeof(int)));
			Assert.Contains("У аргумента 'size' отсутствуют параметры 'w', 'h'.", Capture(commandLine.Parse, out result));

			// No unnamed arguments are registered here, so a single 'a' is reported as not
			// expected at all.
			commandLine = new CommandLine(1049, new[] { "a" }, 0);
			Assert.Contains("Указан один безымянный аргумент. Безымянные аргументы не ожидались.", Capture(commandLine.Parse, out result));
		}

		[Fact]
		public void PrintHelpInfoShowsSynopsisAndParameters()
		{
			bool result;
			// PrintHelpInfo returns nothing, so it is wrapped in a lambda that returns true to fit
			// Capture.
			string output = Capture(() => { Create(1033, 1).PrintHelpInfo(); return true; }, out result);
			string[] lines = output.Split('\n');

			// Optional switches are bracketed and the required req is not. input is bare because
			// one unnamed argument is required, while output is bracketed. Parameter names in the
			// lines below are padded to one column.
			Assert.Contains("Usage: testhost.dll [-v] [-color] -req [-n value] [-x] input [output]", output);
			Assert.Contains("    -v               Verbose output.", lines);
			Assert.Contains("    -n value         A count.", lines);
			Assert.Contains("    input            The input file.", lines);
			// x has no description, so it shows in the synopsis but gets no parameter line.
			Assert.DoesNotContain(lines, line => line.StartsWith("    -x"));
		}
	}
}
