using System;
using System.Diagnostics;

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
			get { return Environment.ProcessPath; }
		}
	}
}
