namespace Privivio.IO
{
	/// <summary>
	/// A volume found by <see cref="FileSystem.FindVolumes"/>.
	/// </summary>
	public sealed class VolumeEntry
	{
		private readonly string _guidPath;

		internal VolumeEntry(string guidPath)
		{
			_guidPath = guidPath;
		}

		/// <summary>Gets the volume's name, \\?\Volume{...}\.</summary>
		public string GuidPath { get { return _guidPath; } }
	}
}
