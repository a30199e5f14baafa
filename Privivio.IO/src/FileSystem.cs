/*
 * Holds the control codes and flag used by this class's native file system calls, plus private
 * helpers that translate .NET access and mode values to and from their native counterparts.
 * ToCreationDisposition and ToAppendPosition split append handling into a native disposition and a
 * later seek. IsVirtualDirectory filters search results by name.
 */
using System;
using Privivio.Platform;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using System.IO;

namespace Privivio.IO
{
    /// <summary>
    /// Предоставляет доступ к операционной системной для работы с файловой системой.
    /// </summary>
    public static partial class FileSystem
    {
        #region fields
        
        /// <summary>
        /// Control codes passed as the code argument of DeviceIoControl.
        /// </summary>
        private const Int32 FSCTL_TXFS_MODIFY_RM = 0x00098144;
        private const Int32 FSCTL_TXFS_QUERY_RM_INFORMATION = 0x00094148;
        private const Int32 FSCTL_TXFS_ROLLFORWARD_REDO = 0x00098150;
        private const Int32 FSCTL_TXFS_ROLLFORWARD_UNDO = 0x00098154;
        private const Int32 FSCTL_TXFS_START_RM = 0x00098158;
        private const Int32 FSCTL_TXFS_SHUTDOWN_RM = 0x0009815C;
        private const Int32 FSCTL_TXFS_READ_BACKUP_INFORMATION = 0x00094160;
        private const Int32 FSCTL_TXFS_WRITE_BACKUP_INFORMATION = 0x00098164;
        private const Int32 FSCTL_TXFS_CREATE_SECONDARY_RM = 0x00098168;
        private const Int32 FSCTL_TXFS_GET_METADATA_INFO = 0x0009416C;
        private const Int32 FSCTL_TXFS_GET_TRANSACTED_VERSION = 0x00094170;
        private const Int32 FSCTL_TXFS_SAVEPOINT_INFORMATION = 0x00098178;
        private const Int32 FSCTL_TXFS_CREATE_MINIVERSION = 0x0009817C;
        private const Int32 FSCTL_TXFS_TRANSACTION_ACTIVE = 0x0009418C;
        private const Int32 FSCTL_TXFS_LIST_TRANSACTION_LOCKED_FILES = 0x000941E0;
        private const Int32 FSCTL_TXFS_LIST_TRANSACTIONS = 0x000941E4;

        /// <summary>
        /// Passed to CreateFileW so that a directory, such as a volume root, can be opened as a
        /// handle.
        /// </summary>
        private const Int32 FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        #endregion

        #region methods

        /// <summary>
        /// Read and Write map to their generic rights, while ReadWrite and any other value fall
        /// through to GenericAll.
        /// </summary>
        private static FileAccessRights 
            ToFileAccessRights(FileAccess access)
        {
            switch (access)
            {
                case FileAccess.Read:
                    return FileAccessRights.GenericRead;
                case FileAccess.Write:
                    return FileAccessRights.GenericWrite;
                default:
                    return FileAccessRights.GenericAll;
            }
        }

        /// <summary>
        /// Both generic flags give ReadWrite, either one alone gives Read or Write, and neither
        /// flag throws ArgumentException.
        /// </summary>
        private static FileAccess 
            ToFileAccess(FileAccessRights accessRights)
        {
            if (accessRights.HasFlag(FileAccessRights.GenericRead))
            {
                if (accessRights.HasFlag(FileAccessRights.GenericWrite))
                    return FileAccess.ReadWrite;
                else
                    return FileAccess.Read;
            }
            else
            {
                if (accessRights.HasFlag(FileAccessRights.GenericWrite))
                    return FileAccess.Write;
                else
                    throw new ArgumentException("accessRights");
            }
        }

        /// <summary>
        /// Windows has no Append disposition: an appending file opens or is created, and
        /// <see cref="ToAppendPosition"/> starts its stream at the end.
        /// </summary>
        private static FileMode
            ToCreationDisposition(FileMode creationMode)
        {
            return creationMode == FileMode.Append ? FileMode.OpenOrCreate : creationMode;
        }

        /// <summary>
        /// Must receive the caller's original mode, because after ToCreationDisposition the mode is
        /// OpenOrCreate and no seek would happen. Returns the same stream so calls can be chained.
        /// </summary>
        private static TransactedFileStream
            ToAppendPosition(TransactedFileStream stream, FileMode creationMode)
        {
            if (creationMode == FileMode.Append)
                stream.Seek(0, SeekOrigin.End);
            return stream;
        }

        /// <summary>
        /// Checks a null-terminated name buffer. It returns true when name[0] is '.', name[1] is
        /// '.' or '\0', and name[2] is '\0'. For example, '.', '.', '\0' gives true, while '.', 'a'
        /// fails at the second test.
        /// </summary>
        private static bool
            IsVirtualDirectory(char[] name)
        {
            if (name[0] != '.')
                return false;
            if ((name[1] != '.') && (name[1] != '\0'))
                return false;
            if (name[2] != '\0')
                return false;
            return true;
        }

        #endregion
    }
}
