/*
 * Wraps Win32 enumeration and volume queries as .NET results. The file, volume and mount point
 * searches are iterators. The first native call opens a search handle, each found item is yielded,
 * and the next-item call reuses that handle and buffer until it returns false, so the handle stays
 * open until enumeration ends or the enumerator is disposed. An invalid handle whose last error
 * means nothing was found yields no items, and any other error throws a NativeException. The
 * transaction queries open the root path with backup semantics, call DeviceIoControl, and retry
 * with a larger buffer while the driver reports more data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Privivio.Platform;
using Microsoft.Win32.SafeHandles;

namespace Privivio.IO
{
	using NativeMemory = Privivio.Platform.NativeMemory;

	public static partial class FileSystem
	{
		/// <summary>
		/// Because this is an iterator, mask is checked only when enumeration starts, not when the
		/// method is called. FindFirstFileW already fills data with the first match, so the loop
		/// body runs once before FindNextFileW is tried.
		/// </summary>
		[DebuggerStepThrough]
		public static IEnumerable<FileEntry> FindFiles (string mask)
		{
			if (mask == null)
				throw new ArgumentNullException ("mask");

			FileEntryData data;

			using (SafeFileSearchHandle handle = NativeMethods.FindFirstFileW (mask, out data))
			{
				if (handle.IsInvalid)
				{
					Int32 lastWin32Error = Marshal.GetLastWin32Error ();

					switch ((SystemResult) lastWin32Error)
					{
						// An empty match, which Windows ends with FileNotFound, gives no entries
						// instead of throwing.
						case SystemResult.OperationCompleted:
						case SystemResult.FileNotFound:
						case SystemResult.NoMoreFiles:
						{
							break;
						}
						default:
						{
							throw NativeException.Create (lastWin32Error);
						}
					}
				}
				else
				{
					do
					{
						// In a do-while loop, continue jumps to the condition, so a skipped entry
						// still advances the search through FindNextFileW.
						if (FileSystem.IsVirtualDirectory (data.Name))
							continue;

						yield return new FileEntry (data);

					} while (NativeMethods.FindNextFileW (handle, out data));
				}
			}
		}

		/// <summary>
		/// This overload is not an iterator, so Path.Combine runs at the call. For example, path
		/// C:\Logs and mask *.txt become C:\Logs\*.txt before the search starts.
		/// </summary>
		[DebuggerStepThrough]
		public static IEnumerable<FileEntry> FindFiles (string path, string mask)
		{
			return FindFiles (System.IO.Path.Combine (path, mask));
		}

		/// <summary>
		/// Uses the same filtering and error handling as the plain overload, but the first match
		/// comes from FindFirstFileTransactedW with the transaction's handle. FindNextFileW then
		/// continues on the handle that call returned. Both null checks wait until enumeration
		/// starts.
		/// </summary>
		[DebuggerStepThrough]
		public static IEnumerable<FileEntry> FindFiles (KtmTransaction transaction, string mask)
		{
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (mask == null)
				throw new ArgumentNullException ("mask");

			FileEntryData data;

			using (SafeFileSearchHandle handle = NativeMethods.FindFirstFileTransactedW (mask, true, out data, 0, IntPtr.Zero, false, transaction.DangerousGetHandle ()))
			{
				if (handle.IsInvalid)
				{
					Int32 lastWin32Error = Marshal.GetLastWin32Error ();

					switch ((SystemResult) lastWin32Error)
					{
						case SystemResult.OperationCompleted:
						case SystemResult.FileNotFound:
						case SystemResult.NoMoreFiles:
						{
							break;
						}
						default:
						{
							throw NativeException.Create (lastWin32Error);
						}
					}
				}
				else
				{
					do
					{
						if (FileSystem.IsVirtualDirectory (data.Name))
							continue;

						yield return new FileEntry (data);

					} while (NativeMethods.FindNextFileW (handle, out data));
				}
			}
		}

		/// <summary>
		/// Combines path and mask at the call, like the non-transacted overload, then defers to the
		/// transacted search.
		/// </summary>
		[DebuggerStepThrough]
		public static IEnumerable<FileEntry> FindFiles (KtmTransaction transaction, string path, string mask)
		{
			return FindFiles (transaction, System.IO.Path.Combine (path, mask));
		}

		[DebuggerStepThrough]
		public static IEnumerable<VolumeEntry> FindVolumes ()
		{
			// One builder serves every call: its Capacity is passed as the buffer length, and each
			// find call writes the next volume name into it.
			StringBuilder buffer = new StringBuilder (0x8000);

			using (SafeVolumeSearchHandle handle = NativeMethods.FindFirstVolumeW (buffer, buffer.Capacity))
			{
				if (handle.IsInvalid)
				{
					Int32 lastWin32Error = Marshal.GetLastWin32Error ();

					// Unlike FindFiles, FileNotFound is not among the empty-result codes here, so
					// it throws.
					switch ((SystemResult) lastWin32Error)
					{
						case SystemResult.OperationCompleted:
						case SystemResult.NoMoreFiles:
						{
							break;
						}
						default:
						{
							throw NativeException.Create (lastWin32Error);
						}
					}
				}
				else
				{
					do
					{
						// ToString copies the current contents, so a yielded entry is unaffected
						// when the next call refills the buffer.
						yield return new VolumeEntry (buffer.ToString ());

					} while (NativeMethods.FindNextVolumeW (handle, buffer, buffer.Capacity));
				}
			}
		}

		/// <summary>
		/// Lists the mount points of the volume named by guidPath, using the same handle-and-buffer
		/// pattern as FindVolumes. The null check is deferred until enumeration starts.
		/// </summary>
		[DebuggerStepThrough]
		public static IEnumerable<MountPointEntry> FindMountPoints (string guidPath)
		{
			if (guidPath == null)
				throw new ArgumentNullException ("guidPath");

			StringBuilder buffer = new StringBuilder (0x8000);

			using (SafeMountPointSearchHandle handle = NativeMethods.FindFirstVolumeMountPointW (guidPath, buffer, buffer.Capacity))
			{
				if (handle.IsInvalid)
				{
					Int32 lastWin32Error = Marshal.GetLastWin32Error ();

					switch ((SystemResult) lastWin32Error)
					{
						case SystemResult.OperationCompleted:
						case SystemResult.NoMoreFiles:
						{
							break;
						}
						default:
						{
							throw NativeException.Create (lastWin32Error);
						}
					}
				}
				else
				{
					do
					{
						yield return new MountPointEntry (buffer.ToString ());

					} while (NativeMethods.FindNextVolumeMountPointW (handle, buffer, buffer.Capacity));
				}
			}
		}

		[DebuggerStepThrough]
		public static VolumeInfo GetVolumeInfo (string guidPath)
		{
			if (guidPath == null)
				throw new ArgumentNullException ("guidPath");

			// Both text buffers pass their Capacity as their length. The serial number, maximum
			// component length and flags come back through out parameters.
			StringBuilder volumeNameBuffer = new StringBuilder (0x180);
			StringBuilder fileSystemNameBuffer = new StringBuilder (0x180);
			Int32 serialNumber;
			Int32 maximumComponentLength;
			FileSystemFlags flags;

			if (!NativeMethods.GetVolumeInformationW (guidPath, volumeNameBuffer, volumeNameBuffer.Capacity, out serialNumber, out maximumComponentLength, out flags, fileSystemNameBuffer, fileSystemNameBuffer.Capacity))
				throw NativeException.Create ();

			return new VolumeInfo (volumeNameBuffer.ToString (), fileSystemNameBuffer.ToString (), serialNumber, maximumComponentLength, flags);
		}

		[DebuggerStepThrough]
		public static string GetVolumeMountPoint (string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException ("filePath");

			StringBuilder buffer = new StringBuilder (0x180);

			// A false return throws. Otherwise whatever the call wrote into the buffer is
			// returned.
			if (!NativeMethods.GetVolumePathNameW (filePath, buffer, buffer.Capacity))
				throw NativeException.Create ();

			return buffer.ToString ();
		}

		[DebuggerStepThrough]
		public static string GetVolumeGuidPath (string mountPoint)
		{
			if (mountPoint == null)
				throw new ArgumentNullException ("mountPoint");

			StringBuilder buffer = new StringBuilder (0x180);

			if (!NativeMethods.GetVolumeNameForVolumeMountPointW (mountPoint, buffer, buffer.Capacity))
				throw NativeException.Create ();

			return buffer.ToString ();
		}

		[DebuggerStepThrough]
		public static string[] GetVolumeMountPoints (string guidPath)
		{
			if (guidPath == null)
				throw new ArgumentNullException ("guidPath");

			// Holds 256*256 = 65536 characters, and length reports how many of them the call
			// filled.
			char[] buffer = new char[256*256];
			Int32 length;

			if (!NativeMethods.GetVolumePathNamesForVolumeNameW (guidPath, buffer, buffer.Length, out length))
				throw NativeException.Create ();

			// Only the first length characters are passed on, and MultiString.GetStrings turns
			// that packed block into the returned array.
			return MultiString.GetStrings (new ArraySegment<Char> (buffer, 0, length));
		}

        public static TransactionEntry[] GetTransactions (string rootPath)
        {
            // The first attempt uses a buffer exactly one header in size. If that is too small,
            // the call fails with MoreDataAvailable, and the header's BufferSizeRequired gives the
            // size for the next attempt.
            Int32 bufferSize = Marshal.SizeOf(typeof(TransactionListData));

            using (SafeFileHandle handle = NativeMethods.CreateFileW (rootPath, FileAccessRights.GenericRead, FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero, FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                // A root path that cannot be opened gives null rather than an exception, so
                // callers must check the result.
                if (handle.IsInvalid)
                    return null;

                while (true)
                {
                    // Each pass allocates a fresh buffer. The continue leaves the using block, so
                    // the old buffer is freed before the loop allocates one of the new size.
                    using (NativeMemory buffer = new NativeMemory (bufferSize))
                    {
                        Int32 result;

                        if (!NativeMethods.DeviceIoControl (handle, FSCTL_TXFS_LIST_TRANSACTIONS, IntPtr.Zero, 0, buffer.Pointer, buffer.Size, out result, IntPtr.Zero))
                        {
                            if (Marshal.GetLastWin32Error() == (Int32)SystemResult.MoreDataAvailable)
                            {
                                bufferSize = (Int32)buffer.ToStructure<TransactionListData>().BufferSizeRequired;
                                continue;
                            }

                            throw NativeException.Create ();
                        }

                        TransactionListData data = buffer.ToStructure<TransactionListData>();
                        // TransactionNumber sizes the array, so zero transactions give an empty
                        // array.
                        TransactionEntry[] entries = new TransactionEntry[data.TransactionNumber];

                        for (Int32 i = 0; i < data.TransactionNumber; i++)
                        {
                            // Entries lie directly after the header. For i = 2, the offset is the
                            // header size plus two entry sizes.
                            Int32 dataOffset = Marshal.SizeOf(typeof(TransactionListData)) + (i * Marshal.SizeOf(typeof(TransactionEntryData)));
                            TransactionEntryData transactionData = buffer.ToStructure<TransactionEntryData>(dataOffset);

                            entries[i] = new TransactionEntry(transactionData.ID, transactionData.State);
                        }

                        return entries;
                    }
                }
            }
        }

        public static TransactionFileEntry[] GetTransactionFiles (string rootPath, Guid transactionID)
        {
            Int32 bufferSize = Marshal.SizeOf(typeof(TransactionFileListData));

            using (SafeFileHandle handle = NativeMethods.CreateFileW (rootPath, FileAccessRights.GenericRead, FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero, FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    return null;

                while (true)
                {
                    using (NativeMemory buffer = new NativeMemory (bufferSize))
                    {
                        Int32 result;

                        // The request header carrying the transaction ID is written into the
                        // buffer, which then serves as both input and output of the control call.
                        // It is rewritten on every pass because each retry gets a new buffer.
                        buffer.FromStructure<TransactionFileListData>(new TransactionFileListData() { TransactionID = transactionID }, false);

                        if (!NativeMethods.DeviceIoControl (handle, FSCTL_TXFS_LIST_TRANSACTION_LOCKED_FILES, buffer.Pointer, buffer.Size, buffer.Pointer, buffer.Size, out result, IntPtr.Zero))
                        {
                            if (Marshal.GetLastWin32Error() == (Int32)SystemResult.MoreDataAvailable)
                            {
                                bufferSize = (Int32)buffer.ToStructure<TransactionFileListData>().BufferSizeRequired;
                                continue;
                            }

                            throw NativeException.Create ();
                        }

                        TransactionFileListData data = buffer.ToStructure<TransactionFileListData>();
                        TransactionFileEntry[] entries = new TransactionFileEntry[data.FileNumber];
                        // The entries form a chain. The header's Offset locates the first entry
                        // and each entry's Offset locates the next, so positions are read rather
                        // than computed.
                        Int32 dataOffset = (Int32)data.Offset;

                        for (Int32 i = 0; i < data.FileNumber; i++)
                        {
                            TransactionFileEntryData fileData = buffer.ToStructure<TransactionFileEntryData>(dataOffset);
                            // The name is read as a string starting just past the entry structure.
                            // Bits 0x1 and 0x2 of NameFlags become the two boolean constructor
                            // arguments.
                            entries[i] = new TransactionFileEntry (buffer.ToUnicodeString (dataOffset + Marshal.SizeOf(typeof(TransactionFileEntryData))), (fileData.NameFlags & 1) != 0, (fileData.NameFlags & 2) != 0);
                            dataOffset = (Int32)fileData.Offset;
                        }

                        return entries;
                    }
                }
            }
        }

        public static TxfResourceManagerEntry GetResorceManagerInfo(string rootPath)
        {
            // Uses the same grow-and-retry loop as GetTransactions, but the retry size comes from
            // BytesRequired.
            Int32 bufferSize = Marshal.SizeOf(typeof(TxfResourceManagerEntryData));

            using (SafeFileHandle handle = NativeMethods.CreateFileW (rootPath, FileAccessRights.GenericRead, FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero, FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    return null;

                while (true)
                {
                    using (NativeMemory buffer = new NativeMemory (bufferSize))
                    {
                        Int32 result;

                        if (!NativeMethods.DeviceIoControl (handle, FSCTL_TXFS_QUERY_RM_INFORMATION, IntPtr.Zero, 0, buffer.Pointer, buffer.Size, out result, IntPtr.Zero))
                        {
                            if (Marshal.GetLastWin32Error() == (Int32)SystemResult.MoreDataAvailable)
                            {
                                bufferSize = buffer.ToStructure<TxfResourceManagerEntryData>().BytesRequired;
                                continue;
                            }

                            throw NativeException.Create ();
                        }

                        TxfResourceManagerEntryData data = buffer.ToStructure<TxfResourceManagerEntryData>();

                        // LogPathOffset is an offset into this same buffer, so the log path is
                        // read before the using block frees the memory.
                        return new TxfResourceManagerEntry(data, buffer.ToUnicodeString(data.LogPathOffset));
                    }
                }
            }
        }
	}
}
