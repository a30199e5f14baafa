using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;

namespace Privivio
{
	/// <summary>Register, parse and interpret command line parameters.</summary>
	public class CommandLine
	{
		/// <summary>
		/// Shared empty list for arguments that take no parameters, so those descriptors need no
		/// array of their own.
		/// </summary>
		internal static CommandLineParameterDescriptor[] NoParameters = new CommandLineParameterDescriptor[] { };


		/// <summary>Initializes a new instance of the <see cref="CommandLine"/> class.</summary>
		/// <param name="arguments">List of command line arguments.</param>
		public CommandLine(string[] arguments)
		{
			// Without a locale ID the messages are always the English set.
			this._localization = new CommandLineLocalization_enUS();
			this._arguments = arguments;
		}


		/// <summary>Initializes a new instance of the <see cref="CommandLine"/> class.</summary>
		/// <param name="arguments">List of command line arguments.</param>
		/// <param name="minUnnamedArgumentCount">Minimum required number of unnamed arguments.</param>
		public CommandLine(string[] arguments, int minUnnamedArgumentCount)
		{
			this._localization = new CommandLineLocalization_enUS();
			this._arguments = arguments;
			// Unnamed arguments up to this count are required; later registered ones are optional.
			// Zero means none are required.
			this._minUnnamedArgumentCount = minUnnamedArgumentCount;
		}


		/// <summary>Initializes a new instance of the <see cref="CommandLine"/> class.</summary>
		/// <param name="localeID">Identifies the localization set of messages.</param>
		/// <param name="arguments">List of command line arguments.</param>
		public CommandLine(int localeID, string[] arguments)
		{
			this._localization = CommandLineLocalization.Create(localeID);
			this._arguments = arguments;
		}


		/// <summary>Initializes a new instance of the <see cref="CommandLine"/> class.</summary>
		/// <param name="localeID">Identifies the localization set of messages.</param>
		/// <param name="arguments">List of command line arguments.</param>
		/// <param name="minUnnamedArgumentCount">Minimum required number of unnamed arguments.</param>
		public CommandLine(int localeID, string[] arguments, int minUnnamedArgumentCount)
		{
			this._localization = CommandLineLocalization.Create(localeID);
			this._arguments = arguments;
			this._minUnnamedArgumentCount = minUnnamedArgumentCount;
		}


		/// <summary>
		/// Restores the colours used for plain help text after an error message.
		/// </summary>
		private static void SetInfoColor()
		{
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.BackgroundColor = ConsoleColor.Black;
		}


		private static void SetErrorColor()
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.BackgroundColor = ConsoleColor.Black;
		}


		/// <summary>Print initial part of help info.</summary>
		protected virtual void PrintHeadingUsage()
		{
			// Write, not WriteLine: the program name and argument synopsis follow on the same
			// line.
			Console.Error.Write(this.Localization.HeadingUsage());
		}


		/// <summary>Print intermediate part of help info.</summary>
		protected virtual void PrintHeadingParameters()
		{
			Console.Error.WriteLine(this.Localization.HeadingParameters());
		}

		/// <summary>Print a message regarding an invalid argument.</summary>
		/// <param name="argumentName">The name of the encountered argument is unknown.</param>
		protected virtual void PrintMessageNamedArgumentIsUnknown(string argumentName)
		{
			SetErrorColor();
			Console.Error.WriteLine();
			Console.Error.WriteLine(this.Localization.MessageNamedArgumentIsUnknown(argumentName));
			SetInfoColor();
		}


		/// <summary>Print a message regarding an invalid argument instance count.</summary>
		/// <param name="argumentDescription">The name of the encountered argument is unknown.</param>
		/// <param name="argumentInstanceCount">The number of occurrences of the argument in the command line.</param>
		protected virtual void PrintMessageNamedArgumentInstanceCountIsInvalid(CommandLineNamedArgumentDescriptor argumentDescription, int argumentInstanceCount)
		{
			SetErrorColor();
			Console.Error.WriteLine();

			// Shortage is checked first; a count can only be short or in excess, never both.
			if (argumentInstanceCount < argumentDescription.MinInstanceCount)
			{
				Console.Error.WriteLine(this.Localization.MessageNamedArgumentShortage(argumentDescription.Name, argumentInstanceCount, argumentDescription.MinInstanceCount));
			}
			else if (argumentInstanceCount > argumentDescription.MaxInstanceCount)
			{
				Console.Error.WriteLine(this.Localization.MessageNamedArgumentExcess(argumentDescription.Name, argumentInstanceCount, argumentDescription.MaxInstanceCount));
			}

			SetInfoColor();
		}


		/// <summary>Print a message regarding an invalid argument instance count.</summary>
		/// <param name="argumentInstanceCount">The number of occurrences of the argument in the command line.</param>
		protected virtual void PrintMessageUnnamedArgumentInstanceCountIsInvalid(int argumentInstanceCount)
		{
			SetErrorColor();
			Console.Error.WriteLine();

			// The shortage message lists every registered unnamed name, optional ones included,
			// not just the missing ones.
			if (argumentInstanceCount < this.MinUnnamedArgumentCount)
			{
				string[] expected = new string[this.UnnamedArgumentDescriptions.Count];

				for (int i = 0; i < expected.Length; ++i)
				{
					expected[i] = this.UnnamedArgumentDescriptions[i].Name;
				}

				Console.Error.WriteLine(this.Localization.MessageUnnamedArgumentShortage(argumentInstanceCount, this.MinUnnamedArgumentCount, expected));
			}

			// Only as many unnamed values as there are descriptors are accepted, so any surplus is
			// an excess.
			if (argumentInstanceCount > this.UnnamedArgumentDescriptions.Count)
			{
				Console.Error.WriteLine(this.Localization.MessageUnnamedArgumentExcess(argumentInstanceCount, this.UnnamedArgumentDescriptions.Count));
			}

			SetInfoColor();
		}


		/// <summary>Print a message regarding a missing argument parameter.</summary>
		/// <param name="argumentName">The name of the argument that lacks a parameter.</param>
		/// <param name="parameterDescriptions">All descriptors of all the parameters the argument should have.</param>
		/// <param name="parameterOffset">The number of parameters found.</param>
		protected virtual void PrintMessageArgumentParameterIsMissing(string argumentName, IList<CommandLineParameterDescriptor> parameterDescriptions, int parameterOffset)
		{
			SetErrorColor();
			// Example: three parameters with one found gives parameterOffset 1 and lists the last
			// two names as missing.
			string[] missingParameters = new string[parameterDescriptions.Count - parameterOffset];

			for (int i = 0; i < missingParameters.Length; ++i)
			{
				missingParameters[i] = parameterDescriptions[i + parameterOffset].Name;
			}

			Console.Error.WriteLine();
			Console.Error.WriteLine(this.Localization.MessageParameterShortage(argumentName, missingParameters));
			SetInfoColor();
		}


		/// <summary>Print a message regarding an argument parameter type conversion problem.</summary>
		/// <param name="argumentName">The name of the argument whose parameter type could not be properly converted to the argument parameter description.</param>
		/// <param name="parameterDescription">The parameter descriptor associated to the offending parameter.</param>
		protected virtual void PrintMessageArgumentParameterTypeIsInvalid(string argumentName, CommandLineParameterDescriptor parameterDescription)
		{
			SetErrorColor();
			Console.Error.WriteLine();
			Console.Error.WriteLine(this.Localization.MessageParameterTypeIsInvalid(argumentName, parameterDescription.Name, parameterDescription.Type));
			SetInfoColor();
		}


		/// <summary>Print Usage information.</summary>
		public virtual void PrintHelpInfo()
		{
			SetInfoColor();
			Console.Error.WriteLine();
			this.PrintHeadingUsage();

			// Only the file name of the running program is shown, without its directory.
			Console.Error.Write(string.Format(this._localization.FormatProvider, " {0}", Path.GetFileName(SpecialPath.ApplicationFile)));

			foreach (CommandLineNamedArgumentDescriptor argumentDescription in this.NamedArgumentDescriptions.Values)
			{
				StringBuilder argumentMessage = new StringBuilder();

				// Optional named arguments are shown in brackets; required ones are repeated
				// MinInstanceCount times, so two required instances print "-x p -x p".
				if (argumentDescription.MinInstanceCount == 0)
				{
					argumentMessage.AppendFormat(this._localization.FormatProvider, " [-{0}", argumentDescription.Name);

					foreach (CommandLineParameterDescriptor parameterDescription in argumentDescription.Parameters)
					{
						argumentMessage.AppendFormat(this._localization.FormatProvider, " {0}", parameterDescription.Name);
					}

					argumentMessage.Append("]");
				}
				else
				{
					for (int i = 0; i < argumentDescription.MinInstanceCount; ++i)
					{
						argumentMessage.AppendFormat(this._localization.FormatProvider, " -{0}", argumentDescription.Name);

						foreach (CommandLineParameterDescriptor parameterDescription in argumentDescription.Parameters)
						{
							argumentMessage.AppendFormat(this._localization.FormatProvider, " {0}", parameterDescription.Name);
						}
					}
				}

				// Wraps before the buffer width is exceeded and indents the new line by the
				// heading's length, so continued lines align under the synopsis.
				if (Console.CursorLeft + argumentMessage.Length > Console.BufferWidth)
				{
					Console.Error.WriteLine();
					Console.Error.Write(new string(' ', this.Localization.HeadingUsage().Length));
				}

				Console.Error.Write(argumentMessage.ToString());
			}

			for (int i = 0; i < this.UnnamedArgumentDescriptions.Count; ++i)
			{
				CommandLineUnnamedArgumentDescriptor argumentDescription = this.UnnamedArgumentDescriptions[i];
				StringBuilder argumentMessage = new StringBuilder();

				// The first MinUnnamedArgumentCount unnamed names are required and shown bare; the
				// rest are bracketed as optional.
				if (i < this.MinUnnamedArgumentCount)
				{
					argumentMessage.AppendFormat(this._localization.FormatProvider, " {0}", argumentDescription.Name);
				}
				else
				{
					argumentMessage.AppendFormat(this._localization.FormatProvider, " [{0}]", argumentDescription.Name);
				}

				if (Console.CursorLeft + argumentMessage.Length > Console.BufferWidth)
				{
					Console.Error.WriteLine();
					Console.Error.Write(new string(' ', this.Localization.HeadingUsage().Length));
				}

				Console.Error.Write(argumentMessage.ToString());
			}

			Console.Error.WriteLine();
			Console.Error.WriteLine();
			this.PrintHeadingParameters();
			Dictionary<CommandLineNamedArgumentDescriptor, string> namedArgumentMessages = new Dictionary<CommandLineNamedArgumentDescriptor, string>();
			// The description column is at least 15 characters wide and widens to fit the longest
			// "name parameters" text.
			int maxMessageLength = 15;

			foreach (CommandLineNamedArgumentDescriptor argumentDescription in this.NamedArgumentDescriptions.Values)
			{
				// Arguments without a description are left out of the detail list but still appear
				// in the synopsis.
				if (argumentDescription.Description != null)
				{
					StringBuilder argumentMessage = new StringBuilder(argumentDescription.Name);

					foreach (CommandLineParameterDescriptor parameterDescription in argumentDescription.Parameters)
					{
						argumentMessage.AppendFormat(this._localization.FormatProvider, " {0}", parameterDescription.Name);
					}

					string message = argumentMessage.ToString();
					namedArgumentMessages.Add(argumentDescription, message);
					maxMessageLength = Math.Max(maxMessageLength, message.Length);
				}
			}

			foreach (CommandLineNamedArgumentDescriptor argumentDescription in this.NamedArgumentDescriptions.Values)
			{
				if (argumentDescription.Description != null)
				{
					Console.Error.WriteLine(string.Format(this._localization.FormatProvider, "    -{0} {1}", namedArgumentMessages[argumentDescription].PadRight(maxMessageLength), argumentDescription.Description));
				}
			}

			Console.Error.WriteLine();

			foreach (CommandLineUnnamedArgumentDescriptor argumentDescription in this.UnnamedArgumentDescriptions)
			{
				if (argumentDescription.Description != null)
				{
					// Padded one extra because named entries carry a leading '-', so both lists
					// put descriptions in the same column.
					Console.Error.WriteLine(string.Format(this._localization.FormatProvider, "    {0} {1}", argumentDescription.Name.PadRight(maxMessageLength + 1), argumentDescription.Description));
				}
			}
		}


		/// <summary>Register command line argument parameters.</summary>
		/// <param name="name">Argument word name.</param>
		/// <param name="description">Argument description.</param>
		public void AddNamed(string name, string description)
		{
			// The dictionary throws on a duplicate name, so each name can be registered only once.
			this.NamedArgumentDescriptions.Add(name, new CommandLineNamedArgumentDescriptor(name, description));
		}


		/// <summary>Register command line argument parameters.</summary>
		/// <param name="name">Argument word name.</param>
		/// <param name="description">Argument description.</param>
		/// <param name="isMandatory">Is the argument required?</param>
		public void AddNamed(string name, string description, bool isMandatory)
		{
			this.NamedArgumentDescriptions.Add(name, new CommandLineNamedArgumentDescriptor(name, description, isMandatory));
		}


		/// <summary>Register command line argument parameters.</summary>
		/// <param name="name">Argument word name.</param>
		/// <param name="description">Argument description.</param>
		/// <param name="isMandatory">Is the argument required?</param>
		/// <param name="parameters">Argument parameter descriptions.</param>
		public void AddNamed(string name, string description, bool isMandatory, params CommandLineParameterDescriptor[] parameters)
		{
			this.NamedArgumentDescriptions.Add(name, new CommandLineNamedArgumentDescriptor(name, description, isMandatory, parameters));
		}


		/// <summary>Register command line argument parameters.</summary>
		/// <param name="name">Argument word name.</param>
		/// <param name="description">Argument description.</param>
		/// <param name="minInstanceCount">Minimum required argument occurrence count.</param>
		/// <param name="maxInstanceCount">Maximum required argument occurrence count.</param>
		/// <param name="parameters">Argument parameter descriptions.</param>
		public void AddNamed(string name, string description, int minInstanceCount, int maxInstanceCount, params CommandLineParameterDescriptor[] parameters)
		{
			this.NamedArgumentDescriptions.Add(name, new CommandLineNamedArgumentDescriptor(name, description, minInstanceCount, maxInstanceCount, parameters));
		}


		/// <summary>Register command line argument parameters.</summary>
		/// <param name="name">Argument word name.</param>
		/// <param name="description">Argument description.</param>
		public void AddUnnamed(string name, string description)
		{
			// Registration order defines the position each unnamed value is matched to and which
			// ones count as required.
			this.UnnamedArgumentDescriptions.Add(new CommandLineUnnamedArgumentDescriptor(name, description));
		}


		/// <summary>Parse supplied argument list according to the configuration.</summary>
		/// <returns>Result of the operation.</returns>
		public bool Parse()
		{
			// Handle no commandline data
			if (this.Arguments.Count == 0)
			{
				// An empty command line is valid only if nothing is mandatory; otherwise help is
				// printed and parsing fails.
				bool hasMandatoryArgument = this.MinUnnamedArgumentCount > 0;

				if (!hasMandatoryArgument)
				{
					foreach (CommandLineNamedArgumentDescriptor argumentDescription in this.NamedArgumentDescriptions.Values)
					{
						hasMandatoryArgument |= (argumentDescription.MinInstanceCount > 0);

						if (hasMandatoryArgument)
						{
							break;
						}
					}
				}

				if (hasMandatoryArgument)
				{
					this.PrintHelpInfo();
					return false;
				}
				else
				{
					return true;
				}
			}

			bool inUnnamedPart = false;
			CommandLineNamedArgumentDescriptor currentNamedArgumentDescription = null;
			IList<CommandLineNamedArgument> currentNamedArguments = null;
			CommandLineNamedArgument currentNamedArgument = null;
			// Holds how many parameters the current named argument still needs; zero means the
			// next token is a new argument.
			int parseState = 0;

			// Analyse the set of command line arguments
			foreach (string argument in this.Arguments)
			{
				// If we are not inside an argument value capturing phase, then we should be reading named or unnamed arguments
				if (parseState == 0)
				{
					// Instant path evaluation
					if (argument.Length < 2)
					{
						// Switch to unnamed mode if necessary
						inUnnamedPart = true;

						// Store argument values in the approriate place
						this.UnnamedArgumentValues.Add(new CommandLineUnnamedArgument(argument));
					}
					else if ((argument[0] == '-') || (argument[0] == '/'))
					{
						// If file path was specified in an earlier argument, then file paths allowed as values
						if (inUnnamedPart)
						{
							// Once an unnamed value has been seen, later tokens starting with '-'
							// or '/' are taken as unnamed values, so paths like "/tmp" work.
							this.UnnamedArgumentValues.Add(new CommandLineUnnamedArgument(argument));
						}
						else
						{
							string argumentName;
							bool actionValue;

							// Was is a confirming or denying argument name?
							if ((argument[1] == '-') || (argument[1] == '+'))
							{
								argumentName = argument.Substring(2);
								actionValue = (argument[1] == '+');
							}
							else
							{
								argumentName = argument.Substring(1);
								actionValue = true;
							}

							// It is a named argument, so find and store accordingly
							if (this.NamedArgumentDescriptions.TryGetValue(argumentName, out currentNamedArgumentDescription))
							{
								if (!this.NamedArgumentValues.TryGetValue(argumentName, out currentNamedArguments))
								{
									currentNamedArguments = new List<CommandLineNamedArgument>();
									this.NamedArgumentValues.Add(argumentName, currentNamedArguments);
								}

								// Create new argument value container
								currentNamedArgument = new CommandLineNamedArgument(actionValue);

								// Determine the parameter count
								parseState = currentNamedArgumentDescription.Parameters.Count;

								// An argument with no parameters is complete at once; otherwise it
								// is stored only after its last parameter is read.
								if (parseState == 0)
								{
									currentNamedArguments.Add(currentNamedArgument);
								}
							}
							else
							{
								this.PrintMessageNamedArgumentIsUnknown(argumentName);
								this.PrintHelpInfo();
								return false;
							}
						}
					}
					else
					{
						// Switch to unnamed mode if necessary
						inUnnamedPart = true;

						// Store argument values in the approriate place
						this.UnnamedArgumentValues.Add(new CommandLineUnnamedArgument(argument));
					}
				}
				else
				{
					// There necessarily must a named argument context and a new parameter value for that argument
					// Evaluate here
					CommandLineParameterDescriptor parameterDescription = currentNamedArgumentDescription.Parameters[currentNamedArgumentDescription.Parameters.Count - parseState];
					object convertedArgument;

					try
					{
						// Parameter values are converted with the current culture's number format,
						// so decimal separators follow the user's locale.
						convertedArgument = Convert.ChangeType(argument, parameterDescription.Type, CultureInfo.CurrentCulture.NumberFormat);
					}
					catch (InvalidCastException)
					{
						this.PrintMessageArgumentParameterTypeIsInvalid(currentNamedArgumentDescription.Name, parameterDescription);
						this.PrintHelpInfo();
						return false;
					}
					catch (FormatException)
					{
						this.PrintMessageArgumentParameterTypeIsInvalid(currentNamedArgumentDescription.Name, parameterDescription);
						this.PrintHelpInfo();
						return false;
					}
					catch (OverflowException)
					{
						this.PrintMessageArgumentParameterTypeIsInvalid(currentNamedArgumentDescription.Name, parameterDescription);
						this.PrintHelpInfo();
						return false;
					}

					// Store parameter value
					currentNamedArgument.ParameterValues.Add(convertedArgument);

					// Reduce the number of parameters we need
					--parseState;

					// Check to see if we read all required parameter values, if so, register as possible value set
					if (parseState == 0)
					{
						// Only complete argument instances are stored, so a partial one never
						// shows up among the values.
						currentNamedArguments.Add(currentNamedArgument);
					}
				}
			}

			// Verify that we read all required parameters
			if (parseState > 0)
			{
				this.PrintMessageArgumentParameterIsMissing(currentNamedArgumentDescription.Name, currentNamedArgumentDescription.Parameters, currentNamedArgumentDescription.Parameters.Count - parseState);
				this.PrintHelpInfo();
				return false;
			}

			// Verify that we read all required named arguments
			foreach (CommandLineNamedArgumentDescriptor argumentDescription in this.NamedArgumentDescriptions.Values)
			{
				// Instance counts are checked only after the whole command line has been read, so
				// repeats anywhere count.
				if (this.NamedArgumentValues.TryGetValue(argumentDescription.Name, out currentNamedArguments))
				{
					if ((currentNamedArguments.Count < argumentDescription.MinInstanceCount) || (currentNamedArguments.Count > argumentDescription.MaxInstanceCount))
					{
						this.PrintMessageNamedArgumentInstanceCountIsInvalid(argumentDescription, currentNamedArguments.Count);
						this.PrintHelpInfo();
						return false;
					}
				}
				else if (argumentDescription.MinInstanceCount > 0)
				{
					this.PrintMessageNamedArgumentInstanceCountIsInvalid(argumentDescription, 0);
					this.PrintHelpInfo();
					return false;
				}
			}

			// Verify that we read all required unnamed arguments
			if (this.UnnamedArgumentValues.Count < this.MinUnnamedArgumentCount)
			{
				this.PrintMessageUnnamedArgumentInstanceCountIsInvalid(this.UnnamedArgumentValues.Count);
				this.PrintHelpInfo();
				return false;
			}
			else if (this.UnnamedArgumentValues.Count > this.UnnamedArgumentDescriptions.Count)
			{
				this.PrintMessageUnnamedArgumentInstanceCountIsInvalid(this.UnnamedArgumentValues.Count);
				this.PrintHelpInfo();
				return false;
			}

			return true;
		}


		/// <summary>
		/// Returns null, not an empty list, when the argument never occurred.
		/// </summary>
		public IList<CommandLineNamedArgument> GetNamedValues(string argumentName)
		{
			IList<CommandLineNamedArgument> argumentValues;

			if (this.NamedArgumentValues.TryGetValue(argumentName, out argumentValues))
			{
				if (argumentValues.Count > 0)
				{
					return argumentValues;
				}
			}

			return null;
		}


		/// <summary>
		/// Returns only the first occurrence; later repeats are ignored here.
		/// </summary>
		public CommandLineNamedArgument GetNamedValue(string argumentName)
		{
			IList<CommandLineNamedArgument> argumentValues;

			if (this.NamedArgumentValues.TryGetValue(argumentName, out argumentValues))
			{
				if (argumentValues.Count > 0)
				{
					return argumentValues[0];
				}
			}

			return null;
		}


		/// <summary>
		/// defaultAction applies only when the argument never occurred.
		/// </summary>
		public bool GetNamedValueAction(string argumentName, bool defaultAction)
		{
			CommandLineNamedArgument argument = this.GetNamedValue(argumentName);
			return (argument == null) ? defaultAction : argument.Action;
		}


		/// <summary>
		/// Returns the first parameter of the first occurrence; the argument must be registered
		/// with at least one parameter, or indexing throws.
		/// </summary>
		public object GetNamedValueParameter(string argumentName)
		{
			CommandLineNamedArgument argument = this.GetNamedValue(argumentName);
			return (argument == null) ? null : argument.ParameterValues[0];
		}


		[SuppressMessage("Microsoft.Design", "CA1024")]
		public IList<CommandLineUnnamedArgument> GetUnnamedValues()
		{
			// Returns null rather than an empty list when no unnamed values were given.
			if (this.UnnamedArgumentValues.Count > 0)
			{
				return this.UnnamedArgumentValues;
			}
			else
			{
				return null;
			}
		}


		/// <summary>Gets the localization set of messages.</summary>
		protected CommandLineLocalization Localization
		{
			[DebuggerStepThrough] get { return this._localization; }
		}


		/// <summary>Gets the named argument descriptions.</summary>
		protected IDictionary<string, CommandLineNamedArgumentDescriptor> NamedArgumentDescriptions
		{
			[DebuggerStepThrough] get { return this._namedArgumentDescriptions; }
		}


		/// <summary>Gets the unnamed argument descriptions.</summary>
		protected IList<CommandLineUnnamedArgumentDescriptor> UnnamedArgumentDescriptions
		{
			[DebuggerStepThrough] get { return this._unnamedArgumentDescriptions; }
		}


		/// <summary>Gets the named argument values.</summary>
		[SuppressMessage("Microsoft.Design", "CA1006")]
		protected IDictionary<string, IList<CommandLineNamedArgument>> NamedArgumentValues
		{
			[DebuggerStepThrough] get { return this._namedArgumentValues; }
		}


		/// <summary>Gets the unnamed argument values.</summary>
		protected IList<CommandLineUnnamedArgument> UnnamedArgumentValues
		{
			[DebuggerStepThrough] get { return this._unnamedArgumentValues; }
		}


		/// <summary>Gets the command line arguments.</summary>
		protected IList<string> Arguments
		{
			[DebuggerStepThrough] get { return this._arguments; }
		}


		/// <summary>Gets the minimum number of unnamed arguments.</summary>
		protected int MinUnnamedArgumentCount
		{
			[DebuggerStepThrough] get { return this._minUnnamedArgumentCount; }
		}


		private readonly CommandLineLocalization _localization;
		private readonly string[] _arguments;
		private readonly int _minUnnamedArgumentCount;
		private readonly IDictionary<string, CommandLineNamedArgumentDescriptor> _namedArgumentDescriptions = new Dictionary<string, CommandLineNamedArgumentDescriptor>();
		private readonly IList<CommandLineUnnamedArgumentDescriptor> _unnamedArgumentDescriptions = new List<CommandLineUnnamedArgumentDescriptor>();

		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
		private IDictionary<string, IList<CommandLineNamedArgument>> _namedArgumentValues = new Dictionary<string, IList<CommandLineNamedArgument>>();
		private readonly IList<CommandLineUnnamedArgument> _unnamedArgumentValues = new List<CommandLineUnnamedArgument>();
	}
}
