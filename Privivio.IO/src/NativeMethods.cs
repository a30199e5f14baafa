/*
 * Declares the kernel32 functions that Privivio.IO wraps, several of them in a plain form and a
 * Transacted form. The Transacted form takes a SafeKtmTransactionHandle and acts inside that
 * kernel transaction. Every declaration sets SetLastError, so after a false result or an invalid
 * handle the caller reads the Win32 error with Marshal.GetLastWin32Error. Searches come as first,
 * next and close triples for files, volumes and mount points. The first call returns a safe handle
 * and the first result, the next call fills later results, and that handle's ReleaseHandle makes
 * the close call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Privivio.Platform;

namespace Privivio.IO
{
	/// <summary>
	/// Win32 functions of kernel32 that Privivio.IO calls.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// EntryPoint names the W export because the managed name drops the suffix; the new
		/// directory takes the attributes of the templatePath directory, and IntPtr.Zero for
		/// securityAttributes gives the default security.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "CreateDirectoryExW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CreateDirectoryEx(string templatePath, string path, IntPtr securityAttributes);

		/// <summary>
		/// Each Transacted declaration repeats its plain counterpart's arguments and adds the
		/// transaction handle last; the change stays invisible outside the transaction until it
		/// commits.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CreateDirectoryTransactedW(string templatePath, string path, IntPtr securityAttributes, SafeKtmTransactionHandle transaction);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RemoveDirectoryW(string path);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RemoveDirectoryTransactedW(string path, SafeKtmTransactionHandle transaction);

		/// <summary>The FileMode value is the creation disposition; Windows has no Append, so FileSystem passes OpenOrCreate.</summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeFileHandle CreateFileW(string path, FileAccessRights accessRights, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition,
			int flagsAndAttributes, IntPtr templateFile);

		/// <summary>
		/// miniVersion selects which view of the file opens, such as FileMiniVersionID.Latest;
		/// extendedParameter is reserved and takes IntPtr.Zero.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeFileHandle CreateFileTransactedW(string path, FileAccessRights accessRights, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition,
			int flagsAndAttributes, IntPtr templateFile, SafeKtmTransactionHandle transaction, ref FileMiniVersionID miniVersion, IntPtr extendedParameter);

		/// <summary>
		/// Sends a control code to an open file or volume handle, as with the FSCTL_TXFS requests
		/// whose answers FileMiniVersionData and TransactionListData lay out; the caller owns both
		/// unmanaged buffers and gives their sizes in bytes, and IntPtr.Zero for overlapped makes
		/// the call finish before it returns.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool DeviceIoControl(SafeFileHandle device, int controlCode, IntPtr inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize,
			out int bytesReturned, IntPtr overlapped);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool DeleteFileW(string path);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool DeleteFileTransactedW(string path, SafeKtmTransactionHandle transaction);

		/// <summary>
		/// The marshaled delegate is only called while this call runs, so it need only live for the
		/// call; progressRoutine may be null, and a Cancel or Stop from it makes the call return
		/// false.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CopyFileExW(string existingPath, string newPath, CopyProgressRoutine progressRoutine, IntPtr data, IntPtr cancel, CopyFileFlags flags);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CopyFileTransactedW(string existingPath, string newPath, CopyProgressRoutine progressRoutine, IntPtr data, IntPtr cancel, CopyFileFlags flags,
			SafeKtmTransactionHandle transaction);

		/// <summary>
		/// Returns false on failure, including a move to another volume without FallbackToCopy.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool MoveFileWithProgressW(string existingPath, string newPath, CopyProgressRoutine progressRoutine, IntPtr data, MoveFileFlags flags);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool MoveFileTransactedW(string existingPath, string newPath, CopyProgressRoutine progressRoutine, IntPtr data, MoveFileFlags flags,
			SafeKtmTransactionHandle transaction);

		/// <summary>
		/// infoLevel 0 is GetFileExInfoStandard, whose answer FileAttributesData lays out; there
		/// the size comes high half first, so SizeHigh 1 and SizeLow 16 give 4294967312.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetFileAttributesExW(string path, int infoLevel, out FileAttributesData data);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetFileAttributesTransactedW(string path, int infoLevel, out FileAttributesData data, SafeKtmTransactionHandle transaction);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetFileAttributesW(string path, FileAttributes attributes);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetFileAttributesTransactedW(string path, FileAttributes attributes, SafeKtmTransactionHandle transaction);

		/// <summary>
		/// newPath comes before existingPath, the reverse of the copy and move calls; both paths
		/// must be on one volume, and securityAttributes is reserved, so it takes IntPtr.Zero.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CreateHardLinkW(string newPath, string existingPath, IntPtr securityAttributes);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CreateHardLinkTransactedW(string newPath, string existingPath, IntPtr securityAttributes, SafeKtmTransactionHandle transaction);

		/// <summary>isDirectory is SYMBOLIC_LINK_FLAG_DIRECTORY; the result is a one-byte BOOLEAN.</summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool CreateSymbolicLinkW(string newPath, string existingPath, [MarshalAs(UnmanagedType.Bool)] bool isDirectory);

		/// <summary>
		/// Keeps the one-byte result and the four-byte directory flag of the plain form above.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool CreateSymbolicLinkTransactedW(string newPath, string existingPath, [MarshalAs(UnmanagedType.Bool)] bool isDirectory,
			SafeKtmTransactionHandle transaction);

		/// <summary>
		/// Returns an invalid handle when the search fails or nothing matches; otherwise data holds
		/// the first entry, and FindNextFileW fills later entries until it returns false with
		/// ERROR_NO_MORE_FILES.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeFileSearchHandle FindFirstFileW(string mask, out FileEntryData data);

		/// <summary>basicInfo is FindExInfoBasic as the info level; searchOperation 0 is a name match.</summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeFileSearchHandle FindFirstFileTransactedW(string mask, [MarshalAs(UnmanagedType.Bool)] bool basicInfo, out FileEntryData data, int searchOperation,
			IntPtr searchFilter, [MarshalAs(UnmanagedType.Bool)] bool additionalFlags, SafeKtmTransactionHandle transaction);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextFileW(SafeFileSearchHandle search, out FileEntryData data);

		/// <summary>
		/// Takes a raw handle because SafeFileSearchHandle.ReleaseHandle passes its handle field
		/// here; the volume and mount point close calls serve their handle classes the same way.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindClose(IntPtr search);

		/// <summary>
		/// length counts characters; each name found has the form \\?\Volume{...}\, trailing
		/// backslash included.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeVolumeSearchHandle FindFirstVolumeW(StringBuilder volumeName, int length);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextVolumeW(SafeVolumeSearchHandle search, StringBuilder volumeName, int length);

		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindVolumeClose(IntPtr search);

		/// <summary>
		/// rootPath is a volume path ending in a backslash; each mount point comes back relative to
		/// that root, the form MountPointEntry keeps.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeMountPointSearchHandle FindFirstVolumeMountPointW(string rootPath, StringBuilder mountPoint, int length);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextVolumeMountPointW(SafeMountPointSearchHandle search, StringBuilder mountPoint, int length);

		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindVolumeMountPointClose(IntPtr search);

		/// <summary>
		/// rootPath must end in a backslash and both buffer lengths count characters; these answers
		/// fill VolumeInfo.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetVolumeInformationW(string rootPath, StringBuilder volumeName, int volumeNameLength, out int serialNumber, out int maximumComponentLength,
			out FileSystemFlags flags, StringBuilder fileSystemName, int fileSystemNameLength);

		/// <summary>
		/// Fills volumePath with the mount point that holds path, ending in a backslash, e.g. C:\
		/// for C:\dir\file.txt.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetVolumePathNameW(string path, StringBuilder volumePath, int length);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetVolumeNameForVolumeMountPointW(string mountPoint, StringBuilder volumeName, int length);

		/// <summary>
		/// pathNames receives each drive letter and mounted folder of the volume, every one ended
		/// by a null, with one more null after the last; C:\ and D:\mnt\ take 3+1+7+1+1 = 13
		/// characters, and returnLength gives the count needed.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetVolumePathNamesForVolumeNameW(string volumeName, [Out] char[] pathNames, int length, out int returnLength);
	}
}
