/*
 * Holds, unchanged, what a volume query reports: the volume's name, its file system name, its
 * serial number, its longest name part and its feature bits, all set once in the constructor.
 */
namespace Privivio.IO
{
	/// <summary>
	/// What <see cref="FileSystem.GetVolumeInfo"/> tells of a volume.
	/// </summary>
	public sealed class VolumeInfo
	{
		private readonly string _name;
		private readonly string _fileSystemName;
		private readonly int _serialNumber;
		private readonly int _maximumComponentLength;
		private readonly FileSystemFlags _flags;

		internal VolumeInfo(string name, string fileSystemName, int serialNumber, int maximumComponentLength, FileSystemFlags flags)
		{
			_name = name;
			_fileSystemName = fileSystemName;
			_serialNumber = serialNumber;
			_maximumComponentLength = maximumComponentLength;
			_flags = flags;
		}

		public string Name { get { return _name; } }

		public string FileSystemName { get { return _fileSystemName; } }

		/// <summary>
		/// The native serial is an unsigned 32-bit number kept as int, so one above 0x7FFFFFFF
		/// reads as negative.
		/// </summary>
		public int SerialNumber { get { return _serialNumber; } }

		public int MaximumComponentLength { get { return _maximumComponentLength; } }

		/// <summary>
		/// A bit set: test one feature with a mask, e.g. (Flags &amp;
		/// FileSystemFlags.SupportsTransactions) != 0.
		/// </summary>
		public FileSystemFlags Flags { get { return _flags; } }
	}
}
