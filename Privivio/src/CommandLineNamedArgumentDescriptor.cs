using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Privivio
{
	/// <summary>
	/// Describes a named command-line argument: how many times it may occur and which parameters
	/// follow each occurrence.
	/// </summary>
	public sealed class CommandLineNamedArgumentDescriptor
	{
		private readonly string _name;
		private readonly string _description;
		private readonly int _minInstanceCount;
		private readonly int _maxInstanceCount;
		private readonly IList<CommandLineParameterDescriptor> _parameters;

		/// <summary>
		/// An optional argument without parameters that may occur at most once.
		/// </summary>
		public CommandLineNamedArgumentDescriptor(string name, string description)
			: this(name, description, 0, 1, null)
		{
		}

		/// <summary>
		/// A mandatory argument occurs exactly once; an optional one at most once.
		/// </summary>
		public CommandLineNamedArgumentDescriptor(string name, string description, bool isMandatory)
			: this(name, description, isMandatory ? 1 : 0, 1, null)
		{
		}

		public CommandLineNamedArgumentDescriptor(string name, string description, bool isMandatory, params CommandLineParameterDescriptor[] parameters)
			: this(name, description, isMandatory ? 1 : 0, 1, parameters)
		{
		}

		/// <summary>
		/// Without parameters the shared <see cref="CommandLine.NoParameters"/> list is used.
		/// </summary>
		public CommandLineNamedArgumentDescriptor(string name, string description, int minInstanceCount, int maxInstanceCount, params CommandLineParameterDescriptor[] parameters)
		{
			_name = name;
			_description = description;
			_minInstanceCount = minInstanceCount;
			_maxInstanceCount = maxInstanceCount;
			_parameters = (parameters == null || parameters.Length == 0) ? CommandLine.NoParameters : parameters;
		}

		public string Name
		{
			[DebuggerStepThrough]
			get { return _name; }
		}

		public string Description
		{
			[DebuggerStepThrough]
			get { return _description; }
		}

		public int MinInstanceCount
		{
			[DebuggerStepThrough]
			get { return _minInstanceCount; }
		}

		public int MaxInstanceCount
		{
			[DebuggerStepThrough]
			get { return _maxInstanceCount; }
		}

		public IList<CommandLineParameterDescriptor> Parameters
		{
			[DebuggerStepThrough]
			get { return _parameters; }
		}
	}
}
