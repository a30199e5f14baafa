/*
 * Exercises FileSystem against a real temporary folder. It covers creating, opening, copying,
 * moving, linking and deleting files and directories, reading and setting attributes, enumerating
 * entries and volumes, and checksums with Crc32Stream. FolderTests gives each test instance a
 * fresh folder and deletes it afterwards, so tests can use fixed names without clashing. Failures
 * surface as NativeException, and the tests pin the HResult of each case: for example 2 for a
 * missing file, 80 or 183 for an existing target, and 5 for a read-only file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privivio.IO;
using Xunit;

namespace Privivio.Tests
{
	/// <summary>A folder of its own for each test, removed after it.</summary>
	public abstract class FolderTests : IDisposable
	{
		/// <summary>
		/// The GUID in N format (32 hex digits, no dashes) makes the name unique. xUnit constructs
		/// the class again for every test.
		/// </summary>
		protected readonly string _root = Path.Combine(Path.GetTempPath(), "privivio-" + Guid.NewGuid().ToString("N"));

		protected FolderTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			// Attributes are reset to Normal first, so the recursive delete meets no read-only
			// file, for example one left by a failing attribute test.
			foreach (string file in Directory.GetFiles(_root, "*", SearchOption.AllDirectories))
			{
				File.SetAttributes(file, FileAttributes.Normal);
			}
			Directory.Delete(_root, true);
		}

		protected string At(string name)
		{
			return Path.Combine(_root, name);
		}
	}

	public sealed class FileSystemTests : FolderTests
	{
		/// <summary>
		/// Creates or overwrites the file and writes the text as UTF-8. Disposing the stream closes
		/// the handle before the caller reads the file back.
		/// </summary>
		private static void Write(string path, string text)
		{
			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.Create))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Reads the whole file through the library's own stream, so reads are covered as well as
		/// writes.
		/// </summary>
		private static string Read(string path)
		{
			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.Open, FileAccess.Read))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		[Fact]
		public void DirectoriesAreCreatedAndDeleted()
		{
			FileSystem.CreateDirectory(At("dir"));
			Assert.True(Directory.Exists(At("dir")));
			FileSystem.CreateDirectory(At("dir"), At("copy"), null);
			Write(At(@"dir/file"), "x");

			// Deleting a directory that still holds a file fails with 145, so the file is deleted
			// first.
			Assert.Equal(145, Assert.Throws<NativeException>(() => FileSystem.DeleteDirectory(At("dir"))).HResult);
			FileSystem.DeleteFile(At(@"dir/file"));
			FileSystem.DeleteDirectory(At("dir"));
			FileSystem.DeleteDirectory(At("copy"));
			Assert.False(Directory.Exists(At("dir")));

			// A missing parent is not created on demand. The failure carries the missing-path
			// message, and creating the existing root fails with 183.
			NativeException error = Assert.Throws<NativeException>(() => FileSystem.CreateDirectory(At(@"missing/child")));
			Assert.Equal("The path does not exist.", error.Message);
			Assert.Equal(183, Assert.Throws<NativeException>(() => FileSystem.CreateDirectory(_root)).HResult);
		}

		[Fact]
		public void FilesAreWrittenReadAndAppended()
		{
			string path = At("data.txt");
			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.CreateNew))
			{
				// Path echoes the argument, and IsTransacted is false because no transaction was
				// passed.
				Assert.Equal(path, stream.Path);
				Assert.False(stream.IsTransacted);
				stream.Write(Encoding.UTF8.GetBytes("hello"), 0, 5);
			}
			// CreateNew on an existing file fails with 80, leaving "hello" intact.
			Assert.Equal(80, Assert.Throws<NativeException>(() => FileSystem.CreateFile(path, FileMode.CreateNew)).HResult);

			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.Append))
			{
				stream.Write(Encoding.UTF8.GetBytes(" world"), 0, 6);
			}
			Assert.Equal("hello world", Read(path));

			// This overload takes raw access rights and a 16-byte buffer. Writing at position 6
			// overwrites "world" in place without changing the length.
			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.Open, FileAccessRights.GenericRead | FileAccessRights.GenericWrite, FileShare.None, 16))
			{
				Assert.True(stream.CanRead && stream.CanWrite);
				stream.Position = 6;
				stream.Write(Encoding.UTF8.GetBytes("WORLD"), 0, 5);
			}
			Assert.Equal("hello WORLD", File.ReadAllText(path));
			// Truncate opens the existing file and cuts it to zero bytes. The empty using block
			// only closes it.
			using (FileSystem.CreateFile(path, FileMode.Truncate, FileAccess.Write)) { }
			Assert.Equal(0, new FileInfo(path).Length);
			Assert.Equal(2, Assert.Throws<NativeException>(() => FileSystem.CreateFile(At("none"), FileMode.Open)).HResult);
		}

		[Fact]
		public async Task StreamsOpenAsynchronouslyAndDeleteOnClose()
		{
			string path = At("async.txt");
			// The asynchronous option is paired with WriteAsync and ReadAsync. DeleteOnClose
			// removes the file when the second stream is disposed.
			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous))
			{
				await stream.WriteAsync(Encoding.UTF8.GetBytes("async"));
			}
			using (TransactedFileStream stream = FileSystem.CreateFile(path, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.DeleteOnClose))
			{
				byte[] buffer = new byte[5];
				Assert.Equal(5, await stream.ReadAsync(buffer));
				Assert.Equal("async", Encoding.UTF8.GetString(buffer));
			}
			Assert.False(File.Exists(path));
		}

		[Fact]
		public void FilesAreCopiedMovedAndDeleted()
		{
			string source = At("source.bin");
			// 200000 zero bytes, so the progress routine reports at least a start of 0 and an end
			// of 200000.
			File.WriteAllBytes(source, new byte[200000]);
			List<long> progress = new List<long>();
			// The second routine argument is the bytes copied so far. Returning Continue lets the
			// copy proceed.
			CopyProgressRoutine watch = (total, done, streamSize, streamDone, stream, reason, from, to, data) =>
			{
				progress.Add(done);
				return CopyProgressResult.Continue;
			};

			FileSystem.CopyFile(source, At("copy.bin"), watch, CopyFileFlags.FailIfExists);
			Assert.Equal(200000, new FileInfo(At("copy.bin")).Length);
			Assert.Equal(0, progress.First());
			Assert.Equal(200000, progress.Last());
			// The two-argument CopyFile fails with 80 on an existing target, while passing 0 as
			// flags overwrites source.
			Assert.Equal(80, Assert.Throws<NativeException>(() => FileSystem.CopyFile(source, At("copy.bin"))).HResult);
			FileSystem.CopyFile(At("copy.bin"), source, 0);

			// Cancel is returned once any bytes are reported, so the copy fails with the cancelled
			// message and leaves no target file.
			NativeException cancelled = Assert.Throws<NativeException>(() =>
				FileSystem.CopyFile(source, At("cancelled.bin"), (a, b, c, d, e, f, g, h, i) => b > 0 ? CopyProgressResult.Cancel : CopyProgressResult.Continue, 0));
			Assert.Equal("The request was cancelled.", cancelled.Message);
			Assert.False(File.Exists(At("cancelled.bin")));

			FileSystem.MoveFile(At("copy.bin"), At("moved.bin"));
			Assert.False(File.Exists(At("copy.bin")));
			// MoveFile does not replace an existing target and fails with 183.
			Assert.Equal(183, Assert.Throws<NativeException>(() => FileSystem.MoveFile(At("moved.bin"), source)).HResult);

			FileSystem.DeleteFile(At("moved.bin"));
			Assert.False(File.Exists(At("moved.bin")));
			Assert.Equal(2, Assert.Throws<NativeException>(() => FileSystem.DeleteFile(At("moved.bin"))).HResult);
		}

		[Fact]
		public void AttributesAreReadAndSet()
		{
			string path = At("attributes.txt");
			// The window opens two seconds early and closes two seconds late, so coarse file
			// timestamps still fall inside it.
			DateTime before = DateTime.Now.AddSeconds(-2);
			File.WriteAllText(path, "12345");

			FileAttributesInfo info = FileSystem.GetAttributes(path);
			Assert.Equal(5, info.Size);
			Assert.False(info.IsReadOnly || info.IsDirectory);
			Assert.InRange(info.LastWriteTime, before, DateTime.Now.AddSeconds(2));
			Assert.InRange(info.CreationTime, before, DateTime.Now.AddSeconds(2));

			FileSystem.SetAttributes(path, FileAttributes.ReadOnly);
			Assert.True(FileSystem.GetAttributes(path).IsReadOnly);
			// While the file is read-only, deleting it, opening it for writing and copying over it
			// all fail with 5, and the content stays "12345".
			Assert.Equal(5, Assert.Throws<NativeException>(() => FileSystem.DeleteFile(path)).HResult);
			Assert.Equal(5, Assert.Throws<NativeException>(() => FileSystem.CreateFile(path, FileMode.Open, FileAccess.Write)).HResult);
			File.WriteAllText(At("other.txt"), "other");
			Assert.Equal(5, Assert.Throws<NativeException>(() => FileSystem.CopyFile(At("other.txt"), path, 0)).HResult);
			Assert.Equal("12345", File.ReadAllText(path));
			FileSystem.SetAttributes(path, FileAttributes.Normal);
			// Setting Normal clears ReadOnly, and GetAttributes then reports exactly Normal.
			Assert.Equal(FileAttributes.Normal, FileSystem.GetAttributes(path).Attributes);

			Assert.True(FileSystem.GetAttributes(_root).IsDirectory);
			Assert.Equal(2, Assert.Throws<NativeException>(() => FileSystem.GetAttributes(At("none"))).HResult);
		}

		[Fact]
		public void LinksReachTheirTargets()
		{
			File.WriteAllText(At("target.txt"), "linked");
			Directory.CreateDirectory(At("folder"));
			File.WriteAllText(At("folder/inside.txt"), "in");

			FileSystem.CreateHardLink(At("target.txt"), At("hard.txt"));
			FileSystem.CreateSymbolicLink(At("target.txt"), At("soft.txt"), false);
			FileSystem.CreateSymbolicLink(At("folder"), At("softdir"), true);

			Assert.Equal("linked", Read(At("hard.txt")));
			Assert.Equal("linked", Read(At("soft.txt")));
			// The symbolic link is itself a reparse point of size 0, yet reading through it yields
			// the target's content.
			Assert.True(FileSystem.GetAttributes(At("soft.txt")).IsReparsePoint);
			Assert.Equal(0, FileSystem.GetAttributes(At("soft.txt")).Size);
			Assert.True(FileSystem.GetAttributes(At("softdir")).IsDirectory);
			// Listing through the directory link shows the target folder's file.
			Assert.Equal(new[] { "inside.txt" }, FileSystem.FindFiles(At("softdir"), "*").Select(entry => entry.Name));
			// A hard link to a directory fails. A second symbolic link under a name that already
			// exists fails with 183.
			Assert.Throws<NativeException>(() => FileSystem.CreateHardLink(At("folder"), At("harddir")));
			Assert.Equal(183, Assert.Throws<NativeException>(() => FileSystem.CreateSymbolicLink(At("folder"), At("softdir"), true)).HResult);
		}

		[Fact]
		public void FindFilesListsMatchingEntries()
		{
			File.WriteAllText(At("a.txt"), "1");
			File.WriteAllText(At("B.TXT"), "22");
			File.WriteAllText(At("c.log"), "333");
			Directory.CreateDirectory(At("sub.txt"));

			// The one-argument FindFiles takes a path that ends in a wildcard. Ordinal sorting
			// puts B.TXT first, because 'B' (66) precedes 'a' (97).
			FileEntry[] all = FileSystem.FindFiles(At("*")).OrderBy(entry => entry.Name, StringComparer.Ordinal).ToArray();
			Assert.Equal(new[] { "B.TXT", "a.txt", "c.log", "sub.txt" }, all.Select(entry => entry.Name));
			// The directory's Size is 0 and its Attributes are exactly Directory.
			Assert.Equal(new long[] { 2, 1, 3, 0 }, all.Select(entry => entry.Size));
			Assert.Equal(FileAttributes.Directory, all[3].Attributes);

			// '?' matches one character, so ?.txt matches a.txt and B.TXT regardless of case, but
			// not sub.txt or c.log.
			Assert.Equal(new[] { "B.TXT", "a.txt" }, FileSystem.FindFiles(_root, "?.txt").Select(entry => entry.Name).OrderBy(name => name, StringComparer.Ordinal));
			Assert.Empty(FileSystem.FindFiles(_root, "*.none"));
			// ToArray sits inside the lambda, so the error is caught whether it comes from the
			// call or from enumeration.
			Assert.Throws<NativeException>(() => FileSystem.FindFiles(At("missing"), "*").ToArray());
		}

		[Fact]
		public void VolumesAreThisMachinesMounts()
		{
			VolumeEntry[] volumes = FileSystem.FindVolumes().ToArray();
			// Every volume's GuidPath must have the \\?\Volume{...}\ form, with lowercase hex
			// digits and dashes.
			Assert.All(volumes, volume => Assert.Matches(@"^\\\\\?\\Volume\{[0-9a-f-]+\}\\$", volume.GuidPath));

			string mountPoint = FileSystem.GetVolumeMountPoint(_root);
			// The temp folder's mount point is a prefix of it ending in '/'. Mapping it to a GUID
			// path and back lists it among that volume's mount points.
			Assert.StartsWith(mountPoint, _root + "/");
			string guidPath = FileSystem.GetVolumeGuidPath(mountPoint);
			Assert.Contains(guidPath, volumes.Select(volume => volume.GuidPath));
			Assert.Contains(mountPoint, FileSystem.GetVolumeMountPoints(guidPath));

			VolumeInfo info = FileSystem.GetVolumeInfo(guidPath);
			Assert.False(string.IsNullOrEmpty(info.FileSystemName));
			Assert.True(info.Flags.HasFlag(FileSystemFlags.SupportsHardLinks));
			// Reading the volume by GUID path and by mount point must describe the same volume, so
			// the serial numbers match.
			Assert.Equal(info.SerialNumber, FileSystem.GetVolumeInfo(mountPoint).SerialNumber);

			string rootVolume = FileSystem.GetVolumeGuidPath("/");
			// FindMountPoints lists entries like "proc/" with no leading slash.
			// GetVolumeMountPoint resolves the ".." segments and returns the absolute "/proc/".
			Assert.Contains("proc/", FileSystem.FindMountPoints(rootVolume).Select(entry => entry.Path));
			Assert.Equal("/proc/", FileSystem.GetVolumeMountPoint(_root + "/../../proc/self"));
			// The temp folder is not itself a mount point, so asking for its GUID path fails.
			Assert.Throws<NativeException>(() => FileSystem.GetVolumeGuidPath(_root));
		}

		[Fact]
		public void Crc32StreamKeepsReadAndWrittenValuesApart()
		{
			using (MemoryStream memory = new MemoryStream())
			using (Crc32Stream stream = new Crc32Stream(memory))
			{
				byte[] digits = Encoding.ASCII.GetBytes("123456789");
				stream.Write(digits, 0, 4);
				stream.Write(digits, 4, 5);
				// Writing the digits in two pieces gives 0xCBF43926, the well-known CRC-32 check
				// value for "123456789". Nothing has been read yet, so Crc32Read is 0.
				Assert.Equal(0xCBF43926u, stream.Crc32Write);
				Assert.Equal(0u, stream.Crc32Read);

				// Reading from position 1 returns the remaining 8 bytes, then 0 at the end.
				// Crc32Read covers only those 8 bytes, matching a Crc32 over digits[1..8], and the
				// write checksum is unchanged.
				stream.Position = 1;
				byte[] buffer = new byte[16];
				Assert.Equal(8, stream.Read(buffer, 0, buffer.Length));
				Assert.Equal(0, stream.Read(buffer, 0, buffer.Length));
				Crc32 expected = new Crc32();
				expected.ComputeHash2(digits, 1, 8);
				Assert.Equal(expected.Value, stream.Crc32Read);
				Assert.Equal(0xCBF43926u, stream.Crc32Write);
			}
		}
	}
}
