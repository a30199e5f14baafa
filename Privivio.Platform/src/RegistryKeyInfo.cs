/*
 * Holds a registry key's name, class string and last write time, all fixed at construction; only
 * code in the same assembly can create one.
 */
using System;

namespace Privivio.Platform
{
	/// <summary>
	/// Maintains information about a registry key.
	/// </summary>
	public sealed class RegistryKeyInfo
	{
		#region Fields
		
		private readonly String _name;
		private readonly String _class;
		private readonly DateTime _lastWriteTime;
		#endregion

		#region Constructors
		
		internal RegistryKeyInfo(String name, String @class, DateTime lastWriteTime)
		{
			_name = name;
			_class = @class;
			_lastWriteTime = lastWriteTime;
		}
		
		#endregion

		#region Properties
		
		public String Name { get { return _name; } }
		
		public String Class { get { return _class; } }
		
		public DateTime LastWriteTime { get { return _lastWriteTime; } }

		#endregion
	}
}
