using System.Diagnostics;

namespace Privivio
{
	/// <summary>
	/// Describes an unnamed command-line argument, matched to values by registration order.
	/// </summary>
	public sealed class CommandLineUnnamedArgumentDescriptor
	{
		private readonly string _name;
		private readonly string _description;

		public CommandLineUnnamedArgumentDescriptor(string name, string description)
		{
			_name = name;
			_description = description;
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
	}
}
