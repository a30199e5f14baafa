namespace Privivio.IO
{
	/// <summary>
	/// A folder of a volume where another volume is mounted, found by
	/// <see cref="FileSystem.FindMountPoints"/>.
	/// </summary>
	public sealed class MountPointEntry
	{
		private readonly string _path;

		internal MountPointEntry(string path)
		{
			_path = path;
		}

		/// <summary>Gets the folder's path from the volume's root.</summary>
		public string Path { get { return _path; } }
	}
}
