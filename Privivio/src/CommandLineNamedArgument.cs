/*
 * Holds one parsed named command-line argument: a flag fixed at construction and a list of
 * parameter values that callers fill after creating it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Privivio
{
	public sealed class CommandLineNamedArgument
	{
		private readonly bool _action;
		private readonly IList<object> _parameterValues = new List<object>();
		public CommandLineNamedArgument(bool action)
		{
			_action = action;
		}

		/// <summary>
		/// The list itself is returned, not a copy, so adding to it changes this argument.
		/// </summary>
		public IList<object> ParameterValues
		{
			[DebuggerStepThrough]
			get { return _parameterValues; }
		}

		public bool Action
		{
			[DebuggerStepThrough]
			get { return _action; }
		}
	}
}
