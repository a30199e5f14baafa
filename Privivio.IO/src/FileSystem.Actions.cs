/*
 * Wraps Win32 file and directory calls: creating and removing directories, opening files as
 * streams, making miniversion snapshots, deleting, copying and moving files, reading and writing
 * attributes, and creating hard and symbolic links. Most operations come as a plain form and as a
 * form bound to a KtmTransaction, which passes the transaction's raw handle to the matching
 * transacted native function. Each full overload validates its arguments, makes one native call,
 * and turns a false or invalid-handle result into NativeException.Create straight away. The
 * shorter overloads only supply defaults and forward to a full one. File opens map the mode
 * through ToCreationDisposition before the call and ToAppendPosition after it, and they record
 * whether the stream is transacted, which CreateFileMiniVersion(transaction, fileStream) later
 * checks.
 */
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using Privivio.Platform;
using System.IO;

namespace Privivio.IO
{
	public static partial class FileSystem
	{
		/// <summary>
		/// With a null templatePath the new directory takes no attributes from a template.
		/// </summary>
		[DebuggerStepThrough]
		public static void CreateDirectory (string templatePath, string path, GenericSecurityDescriptor securityDescriptor)
		{
			// Only path is required here, since templatePath and securityDescriptor may both be
			// null, as the two-argument overload shows.
			if (path == null)
				throw new ArgumentNullException ("path");

			// The using block keeps the SecurityAttributes alive until the native call has
			// returned, so security.Pointer is still valid while Windows reads it.
			using (SecurityAttributes security = new SecurityAttributes (securityDescriptor, true))
			{
				// Any failure surfaces through NativeException.Create, which is called right after
				// the native call so the last Win32 error is still current.
				if (!NativeMethods.CreateDirectoryEx (templatePath, path, security.Pointer))
					throw NativeException.Create ();
			}
		}

		[DebuggerStepThrough]
		public static void CreateDirectory (string path)
		{
			// Plain form: no template directory, a null security descriptor and no transaction.
			CreateDirectory (null, path, null);
		}

		/// <summary>
		/// Transacted counterpart of the four-argument overload above, with the same steps. It
		/// calls CreateDirectoryTransactedW with the transaction's handle, so the new directory
		/// belongs to that transaction.
		/// </summary>
		[DebuggerStepThrough]
		public static void CreateDirectory (KtmTransaction transaction, string templatePath, string path, GenericSecurityDescriptor securityDescriptor)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			using (SecurityAttributes security = new SecurityAttributes (securityDescriptor, true))
			{
				// A null transaction throws NullReferenceException here, not
				// ArgumentNullException, because this overload does not check it.
				if (!NativeMethods.CreateDirectoryTransactedW (templatePath, path, security.Pointer, transaction.DangerousGetHandle ()))
					throw NativeException.Create ();
			}
		}

		[DebuggerStepThrough]
		public static void CreateDirectory (KtmTransaction transaction, string path)
		{
			// Forwards with no template and a null security descriptor, inside the given
			// transaction.
			CreateDirectory (transaction, null, path, null);
		}

		[DebuggerStepThrough]
		public static void DeleteDirectory (string path)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			// RemoveDirectoryW succeeds only on an empty directory. A directory that still has
			// entries makes it fail, and this method then throws.
			if (!NativeMethods.RemoveDirectoryW (path))
				throw NativeException.Create ();
		}

		[DebuggerStepThrough]
		public static void DeleteDirectory (KtmTransaction transaction, string path)
		{
			// The transaction is checked before the path, so a call with both null reports
			// "transaction".
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (path == null)
				throw new ArgumentNullException ("path");

			if (!NativeMethods.RemoveDirectoryTransactedW (path, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();
		}

		/// <summary>
		/// Full non-transacted open that takes raw FileAccessRights. The stream's FileAccess is
		/// derived back from those rights, so rights with neither GenericRead nor GenericWrite make
		/// ToFileAccess throw after the handle is already open.
		/// </summary>
		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode creationMode, FileAccessRights accessRights, FileShare shareMode, int bufferSize, FileAttributes attributes, FileOptions options, GenericSecurityDescriptor securityDescriptor)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			// Disposed once the stream has been built. The file handle itself goes into the
			// returned TransactedFileStream and is not released here.
			using (SecurityAttributes security = new SecurityAttributes (securityDescriptor, true))
			{
				// The attributes and options enums are OR-ed into the single flags-and-attributes
				// argument of CreateFileW.
				SafeFileHandle handle = NativeMethods.CreateFileW (path, accessRights, shareMode, security.Pointer, ToCreationDisposition (creationMode), (int) attributes | (int) options, IntPtr.Zero);

				// CreateFileW reports failure through an invalid handle, not a false return, so
				// IsInvalid is the test. No other call runs before NativeException.Create reads
				// the error.
				if (handle.IsInvalid)
					throw NativeException.Create ();

				// The last argument marks the stream as not transacted.
				// CreateFileMiniVersion(transaction, fileStream) later rejects such streams.
				return ToAppendPosition (new TransactedFileStream (path, handle, ToFileAccess (accessRights), bufferSize, options.HasFlag (FileOptions.Asynchronous), false), creationMode);
			}
		}

		/// <summary>
		/// Overload that takes managed FileAccess. ToFileAccessRights maps it for the native call:
		/// Read becomes GenericRead, Write becomes GenericWrite, and ReadWrite becomes GenericAll.
		/// </summary>
		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode creationMode, FileAccess access, FileShare shareMode, int bufferSize, FileOptions options, GenericSecurityDescriptor securityDescriptor)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			// The call uses the same pattern as the FileAccessRights overload: the descriptor
			// wrapper lives for the call, and an invalid handle throws at once.
			using (SecurityAttributes security = new SecurityAttributes (securityDescriptor, true))
			{
				// This overload passes no FileAttributes, so only the option bits reach the flags
				// argument.
				SafeFileHandle handle = NativeMethods.CreateFileW (path, ToFileAccessRights (access), shareMode, security.Pointer, ToCreationDisposition (creationMode), (int) options, IntPtr.Zero);

				if (handle.IsInvalid)
					throw NativeException.Create ();

				// The stream is given the caller's FileAccess as passed, not a value derived back
				// from the rights. ReadWrite therefore stays ReadWrite even though GenericAll was
				// requested.
				return ToAppendPosition (new TransactedFileStream (path, handle, access, bufferSize, options.HasFlag (FileOptions.Asynchronous), false), creationMode);
			}
		}

		/// <summary>
		/// Full transacted open, and the overload that every transacted CreateFile form below
		/// forwards to.
		/// </summary>
		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (KtmTransaction transaction, string path, FileMode creationMode, FileAccessRights accessRights, FileShare shareMode, int bufferSize, FileAttributes attributes, FileOptions options, GenericSecurityDescriptor securityDescriptor, FileMiniVersionID miniVersionID)
		{
			// The transaction and the path are both null-checked before any native resource is
			// created.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (path == null)
				throw new ArgumentNullException ("path");

			using (SecurityAttributes security = new SecurityAttributes (securityDescriptor, true))
			{
				// miniVersionID goes by ref. Latest, the value the shorter overloads pass, opens
				// the current transacted view.
				SafeFileHandle handle = NativeMethods.CreateFileTransactedW (path, accessRights, shareMode, security.Pointer, ToCreationDisposition (creationMode), (int) attributes | (int) options, IntPtr.Zero, transaction.DangerousGetHandle (),
																						ref miniVersionID, IntPtr.Zero);

				// An invalid handle here covers both open failures and a miniversion that cannot
				// be opened.
				if (handle.IsInvalid)
					throw NativeException.Create ();

				// The final true marks the stream as transacted, which is the condition
				// CreateFileMiniVersion(transaction, fileStream) requires.
				return ToAppendPosition (new TransactedFileStream (path, handle, ToFileAccess (accessRights), bufferSize, options.HasFlag (FileOptions.Asynchronous), true), creationMode);
			}
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
		{
			// Forwards with a null security descriptor.
			return CreateFile (path, mode, access, share, bufferSize, options, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
		{
			// Forwards with FileOptions.None, so the stream is synchronous.
			return CreateFile (path, mode, access, share, bufferSize, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccess access, FileShare share)
		{
			// The 4096-byte buffer is the default every shorter overload in this file passes when
			// the caller gives none.
			return CreateFile (path, mode, access, share, 4096, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccess access)
		{
			// FileShare.Read is the default share mode. Other openers may read the file while it
			// is open, but they may not write to it or delete it.
			return CreateFile (path, mode, access, FileShare.Read, 4096, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode)
		{
			// Append is given write-only access, since FileMode.Append rejects reading. Every
			// other mode gets ReadWrite.
			return CreateFile (path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccessRights accessRights, FileShare share, int bufferSize, FileOptions options)
		{
			// Overloads taking FileAccessRights pass FileAttributes.Normal, which only matters
			// when the call creates a file.
			return CreateFile (path, mode, accessRights, share, bufferSize, FileAttributes.Normal, options, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccessRights accessRights, FileShare share, int bufferSize)
		{
			// Forwards with FileAttributes.Normal, FileOptions.None and a null security
			// descriptor.
			return CreateFile (path, mode, accessRights, share, bufferSize, FileAttributes.Normal, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccessRights accessRights, FileShare share)
		{
			// Uses the 4096-byte default buffer and the caller's share mode.
			return CreateFile (path, mode, accessRights, share, 4096, FileAttributes.Normal, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (string path, FileMode mode, FileAccessRights accessRights)
		{
			// Uses FileShare.Read and the 4096-byte default buffer.
			return CreateFile (path, mode, accessRights, FileShare.Read, 4096, FileAttributes.Normal, FileOptions.None, null);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (KtmTransaction transaction, string path, FileMode mode, FileAccessRights accessRights, FileShare share, int bufferSize, FileOptions options)
		{
			// Transacted short forms pass FileMiniVersionID.Latest, so they open the transaction's
			// current view of the file.
			return CreateFile (transaction, path, mode, accessRights, share, bufferSize, FileAttributes.Normal, options, null, FileMiniVersionID.Latest);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (KtmTransaction transaction, string path, FileMode mode, FileAccessRights accessRights, FileShare share, int bufferSize)
		{
			return CreateFile (transaction, path, mode, accessRights, share, bufferSize, FileAttributes.Normal, FileOptions.None, null, FileMiniVersionID.Latest);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (KtmTransaction transaction, string path, FileMode mode, FileAccessRights accessRights, FileShare share, FileMiniVersionID miniVersion)
		{
			// This is the only short transacted overload that lets the caller choose the
			// miniversion to open.
			return CreateFile (transaction, path, mode, accessRights, share, 4096, FileAttributes.Normal, FileOptions.None, null, miniVersion);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (KtmTransaction transaction, string path, FileMode mode, FileAccessRights accessRights, FileShare share)
		{
			// Forwards with the default buffer, normal attributes, no options, a null descriptor
			// and the latest miniversion.
			return CreateFile (transaction, path, mode, accessRights, share, 4096, FileAttributes.Normal, FileOptions.None, null, FileMiniVersionID.Latest);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFile (KtmTransaction transaction, string path, FileMode mode, FileAccessRights accessRights)
		{
			// Same as the overload above, but with FileShare.Read as the share mode.
			return CreateFile (transaction, path, mode, accessRights, FileShare.Read, 4096, FileAttributes.Normal, FileOptions.None, null, FileMiniVersionID.Latest);
		}

		/// <summary>
		/// Takes a snapshot of a transacted file as it stands now and returns it as a separate
		/// read-only stream. The work takes two steps: an FSCTL on the base handle creates the
		/// miniversion, and a transacted open of path with that miniversion's ID reads it. The same
		/// transaction must be given to both steps.
		/// </summary>
		[DebuggerStepThrough]
		public static TransactedFileStream CreateFileMiniVersion (KtmTransaction transaction, string path, SafeFileHandle baseHandle, int bufferSize, FileOptions options)
		{
			// The transaction is required because the snapshot is opened through
			// CreateFileTransactedW with its handle.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (path == null)
				throw new ArgumentNullException ("path");

			// baseHandle is not null-checked. A null handle throws NullReferenceException instead
			// of ArgumentException.
			if (baseHandle.IsInvalid)
				throw new ArgumentException ("handle");

			// 256 bytes is the fixed output buffer for the miniversion FSCTL. Only the leading
			// FileMiniVersionData is read from it.
			using (NativeMemory buffer = new NativeMemory (256))
			{
				// Receives the byte count that DeviceIoControl reports for the output buffer.
				Int32 result;

				// Creates a miniversion on the transacted base handle. The returned ID is then
				// used to open that snapshot read-only.
				if (!NativeMethods.DeviceIoControl (baseHandle, FSCTL_TXFS_CREATE_MINIVERSION, IntPtr.Zero, 0, buffer.Pointer, buffer.Size, out result, IntPtr.Zero))
					throw NativeException.Create ();

				// Reads the structure from the start of the native buffer, before the using block
				// frees that buffer.
				FileMiniVersionData data = buffer.ToStructure<FileMiniVersionData> ();
				// Copied into a local because the ID is passed by ref to CreateFileTransactedW.
				FileMiniVersionID miniVersionID = data.MiniVersionID;
				// The snapshot is always opened for read with shared read/write and no security
				// descriptor, whatever the caller's options.
				SafeFileHandle handle = NativeMethods.CreateFileTransactedW (path, FileAccessRights.GenericRead, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (Int32) options, IntPtr.Zero,
																					transaction.DangerousGetHandle (), ref miniVersionID, IntPtr.Zero);

				// The native buffer is still disposed when this throws, because the throw happens
				// inside the using block.
				if (handle.IsInvalid)
					throw NativeException.Create ();

				// Read-only and transacted. Without a creation mode there is no append step, so
				// the stream starts at position 0.
				return new TransactedFileStream (path, handle, FileAccess.Read, bufferSize, options.HasFlag (FileOptions.Asynchronous), true);
			}
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFileMiniVersion (KtmTransaction transaction, string path, SafeFileHandle baseHandle)
		{
			// Forwards with the 4096-byte default buffer and no options.
			return CreateFileMiniVersion (transaction, path, baseHandle, 4096, FileOptions.None);
		}

		[DebuggerStepThrough]
		public static TransactedFileStream CreateFileMiniVersion (KtmTransaction transaction, TransactedFileStream fileStream)
		{
			// The fileStream argument is checked here, but the transaction is left to the full
			// overload, which checks it before any native call.
			if (fileStream == null)
				throw new ArgumentNullException ("fileStream");

			// A stream from a non-transacted CreateFile overload was built with false and is
			// rejected here, for example one returned by CreateFile(path, mode).
			if (!fileStream.IsTransacted)
				throw new ArgumentException ("fileStream");

			// Only transacted streams are accepted, because the miniversion FSCTL needs a handle
			// opened inside a transaction.
			return CreateFileMiniVersion (transaction, fileStream.Path, fileStream.SafeFileHandle, 4096, FileOptions.None);
		}

		[DebuggerStepThrough]
		public static void DeleteFile (string path)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			// DeleteFileW removes files only. A directory path fails and throws, so directories go
			// through DeleteDirectory.
			if (!NativeMethods.DeleteFileW (path))
				throw NativeException.Create ();
		}

		[DebuggerStepThrough]
		public static void DeleteFile (KtmTransaction transaction, string path)
		{
			// The transaction is checked before the path, as in the other transacted overloads.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (path == null)
				throw new ArgumentNullException ("path");

			if (!NativeMethods.DeleteFileTransactedW (path, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();
		}

		[DebuggerStepThrough]
		public static void CopyFile (string existingPath, string newPath, CopyProgressRoutine progressRoutine, CopyFileFlags flags)
		{
			// Both paths are checked before the native copy starts, and existingPath is checked
			// first.
			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// The two IntPtr.Zero arguments pass no context data to the progress routine and no
			// cancel flag, so a copy can only be stopped through the routine itself.
			if (!NativeMethods.CopyFileExW (existingPath, newPath, progressRoutine, IntPtr.Zero, IntPtr.Zero, flags))
				throw NativeException.Create ();

			// Keeps the managed delegate reachable until the native copy, which may call it back,
			// has returned.
			GC.KeepAlive (progressRoutine);
		}

		[DebuggerStepThrough]
		public static void CopyFile (string existingPath, string newPath, CopyFileFlags flags)
		{
			// A null progress routine means no callbacks happen during the copy.
			CopyFile (existingPath, newPath, null, flags);
		}

		[DebuggerStepThrough]
		public static void CopyFile (string existingPath, string newPath)
		{
			// Defaults to FailIfExists, so an existing target is never overwritten unless flags
			// say so.
			CopyFile (existingPath, newPath, null, CopyFileFlags.FailIfExists);
		}

		[DebuggerStepThrough]
		public static void CopyFile (KtmTransaction transaction, string existingPath, string newPath, CopyProgressRoutine progressRoutine, CopyFileFlags flags)
		{
			// Same checks as the plain copy, with the transaction checked first.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// Same call as CopyFileExW, plus the transaction's handle as the final argument.
			if (!NativeMethods.CopyFileTransactedW (existingPath, newPath, progressRoutine, IntPtr.Zero, IntPtr.Zero, flags, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();

			// The delegate is kept reachable until the transacted copy has returned, for the same
			// reason as in the plain copy.
			GC.KeepAlive (progressRoutine);
		}

		[DebuggerStepThrough]
		public static void CopyFile (KtmTransaction transaction, string existingPath, string newPath, CopyFileFlags flags)
		{
			// Forwards with no progress routine and the caller's flags.
			CopyFile (transaction, existingPath, newPath, null, flags);
		}

		[DebuggerStepThrough]
		public static void CopyFile (KtmTransaction transaction, string existingPath, string newPath)
		{
			// Like the plain two-path copy, this defaults to FailIfExists, so an existing target
			// makes the call throw.
			CopyFile (transaction, existingPath, newPath, null, CopyFileFlags.FailIfExists);
		}

		[DebuggerStepThrough]
		public static void MoveFile (string existingPath, string newPath, CopyProgressRoutine progressRoutine, MoveFileFlags flags)
		{
			// Both paths are validated before MoveFileWithProgressW runs.
			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// IntPtr.Zero passes no context data to the progress routine.
			if (!NativeMethods.MoveFileWithProgressW (existingPath, newPath, progressRoutine, IntPtr.Zero, flags))
				throw NativeException.Create ();

			// The progress delegate stays reachable for the whole native move, during which it may
			// be called back.
			GC.KeepAlive (progressRoutine);
		}

		[DebuggerStepThrough]
		public static void MoveFile (string existingPath, string newPath, MoveFileFlags flags)
		{
			// Forwards with no progress routine, so the move happens without callbacks.
			MoveFile (existingPath, newPath, null, flags);
		}

		[DebuggerStepThrough]
		public static void MoveFile (string existingPath, string newPath)
		{
			// Defaults to FallbackToCopy, so a move across volumes becomes a copy followed by a
			// delete.
			MoveFile (existingPath, newPath, null, MoveFileFlags.FallbackToCopy);
		}

		[DebuggerStepThrough]
		public static void MoveFile (KtmTransaction transaction, string existingPath, string newPath, CopyProgressRoutine progressRoutine, MoveFileFlags flags)
		{
			// The transaction is checked first, then the source path, then the target path.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// Same as MoveFileWithProgressW, plus the transaction's handle.
			if (!NativeMethods.MoveFileTransactedW (existingPath, newPath, progressRoutine, IntPtr.Zero, flags, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();

			// The delegate is kept alive through the transacted move, as in the plain overload.
			GC.KeepAlive (progressRoutine);
		}

		[DebuggerStepThrough]
		public static void MoveFile (KtmTransaction transaction, string existingPath, string newPath, MoveFileFlags flags)
		{
			MoveFile (transaction, existingPath, newPath, null, flags);
		}

		[DebuggerStepThrough]
		public static void MoveFile (KtmTransaction transaction, string existingPath, string newPath)
		{
			// The transacted default also uses FallbackToCopy.
			MoveFile (transaction, existingPath, newPath, null, MoveFileFlags.FallbackToCopy);
		}

		/// <summary>
		/// Reads the timestamps, size and attribute flags of a path in a single native call, and
		/// throws if the path cannot be queried.
		/// </summary>
		public static FileAttributesInfo GetAttributes (string path)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			// Filled only through the out argument. It is read only when the call succeeds,
			// because a failure throws first.
			FileAttributesData data;

			// The 0 selects the standard attribute-info level, which fills FileAttributesData.
			if (!NativeMethods.GetFileAttributesExW (path, 0, out data))
				throw NativeException.Create ();

			// The raw native structure is wrapped in FileAttributesInfo for callers.
			return new FileAttributesInfo (data);
		}

		/// <summary>
		/// Transacted read, so the result reflects the transaction's view of the path, including
		/// changes that are not yet committed.
		/// </summary>
		public static FileAttributesInfo GetAttributes (KtmTransaction transaction, string path)
		{
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (path == null)
				throw new ArgumentNullException ("path");

			FileAttributesData data;

			// The same 0 info level as the plain overload, plus the transaction's handle.
			if (!NativeMethods.GetFileAttributesTransactedW (path, 0, out data, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();

			return new FileAttributesInfo (data);
		}

		public static void SetAttributes (string path, FileAttributes attributes)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			// SetFileAttributesW replaces the whole attribute set rather than adding to it. For
			// example, passing only ReadOnly to a hidden file also clears Hidden.
			if (!NativeMethods.SetFileAttributesW (path, attributes))
				throw NativeException.Create ();
		}

		public static void SetAttributes (KtmTransaction transaction, string path, FileAttributes attributes)
		{
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (path == null)
				throw new ArgumentNullException ("path");

			// The new attributes take effect inside the transaction.
			if (!NativeMethods.SetFileAttributesTransactedW (path, attributes, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();
		}

		[DebuggerStepThrough]
		public static void CreateHardLink (string existingPath, string newPath)
		{
			// A hard link needs an existing file, so both names are required.
			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// The native API takes the new link first and the target second, the opposite of this
			// method's parameters.
			if (!NativeMethods.CreateHardLinkW (newPath, existingPath, IntPtr.Zero))
				throw NativeException.Create ();
		}

		[DebuggerStepThrough]
		public static void CreateHardLink (KtmTransaction transaction, string existingPath, string newPath)
		{
			// The transaction is checked before either path.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");

			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// Same reversed argument order as the plain overload: the new link first, then the
			// existing file.
			if (!NativeMethods.CreateHardLinkTransactedW (newPath, existingPath, IntPtr.Zero, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();
		}

		/// <summary>
		/// isDirectory is passed through as the native flag that marks the link's target as a
		/// directory. It has to match the target, because the flag is not derived from the path
		/// here.
		/// </summary>
		[DebuggerStepThrough]
		public static void CreateSymbolicLink (string existingPath, string newPath, bool isDirectory)
		{
			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			// Both names are checked before the native call.
			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// Same reversed order as the hard link: the link name goes first, then the target.
			if (!NativeMethods.CreateSymbolicLinkW (newPath, existingPath, isDirectory))
				throw NativeException.Create ();
		}

		[DebuggerStepThrough]
		public static void CreateSymbolicLink (KtmTransaction transaction, string existingPath, string newPath, bool isDirectory)
		{
			// The transaction is checked first, then existingPath, then newPath.
			if (transaction == null)
				throw new ArgumentNullException ("transaction");
			
			if (existingPath == null)
				throw new ArgumentNullException ("existingPath");

			if (newPath == null)
				throw new ArgumentNullException ("newPath");

			// The link is created inside the transaction, with the same reversed argument order as
			// the plain overload.
			if (!NativeMethods.CreateSymbolicLinkTransactedW (newPath, existingPath, isDirectory, transaction.DangerousGetHandle ()))
				throw NativeException.Create ();
		}
	}
}
