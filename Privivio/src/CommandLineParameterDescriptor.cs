/*
 * Holds a fixed pairing of a command-line parameter name with a Type; neither value can change
 * after construction.
 */
using System;
using System.Diagnostics;

namespace Privivio
{
	public sealed class CommandLineParameterDescriptor
	{
		private readonly string _name;
		private readonly Type _type;

		/// <summary>
		/// With no type given, the type defaults to string.
		/// </summary>
		public CommandLineParameterDescriptor(string name)
		{
			_name = name;
			_type = typeof(string);
		}

		public CommandLineParameterDescriptor(string name, Type type)
		{
			_name = name;
			_type = type;
		}

		public string Name
		{
			[DebuggerStepThrough]
			get { return _name; }
		}

		public Type Type
		{
			[DebuggerStepThrough]
			get { return _type; }
		}
	}
}
