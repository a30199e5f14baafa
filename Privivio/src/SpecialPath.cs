using System;
using System.Diagnostics;
using System.Reflection;

namespace Privivio
{
	/// <summary>
	/// Paths of special files and folders.
	/// </summary>
	public static class SpecialPath
	{
		/// <summary>
		/// Gets the path of the running program's file.
		/// </summary>
		public static string ApplicationFile
		{
			[DebuggerStepThrough]
			get { return Assembly.GetEntryAssembly().Location; }
		}
	}
}
