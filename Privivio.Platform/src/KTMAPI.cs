/*
 * Declares the managed views of Kernel Transaction Manager data: the layout of a notification
 * record and its recovery argument, flag sets for notification types and for access rights on
 * transaction-manager, resource-manager, transaction and enlistment handles, an outcome enum, and
 * a COM interface for getting a kernel transaction handle from a transaction.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Transactions;
using System.Security.AccessControl;

namespace Privivio.Platform
{
    /// <summary>
    /// The fields keep their natural alignment, as in the record the kernel hands back;
    /// reordering or changing field sizes breaks reading it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KtmEnlistmentNotification
    {
        public IntPtr Context;
        /// <summary>
        /// U4 marshals the enum as an unsigned 4-byte value rather than its default signed int.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public KtmEnlistmentNotificationType Type;
        /// <summary>
        /// Being 8 bytes, this field is aligned to 8; on 64-bit, Context fills bytes 0–7, Type
        /// 8–11, padding 12–15, VirtualClock 16–23 and ArgumentLength 24–27.
        /// </summary>
        public long VirtualClock;
        public int ArgumentLength;
    }

    /// <summary>
    /// Two 16-byte Guids with no padding, so this argument is 32 bytes.
    /// </summary>
    internal struct KtmEnlistmentNotificationRecoveryArgument
    {
        public Guid EnlistmentID;
        public Guid TransactionID;
    }

    /// <summary>
    /// Each named value is one bit, so a received type can hold several at once; for example,
    /// Prepare | Commit is 0x6.
    /// </summary>
    [Flags]
    public enum KtmEnlistmentNotificationType
    {
        PrePrepare = 0x00000001,
        Prepare = 0x00000002,
        Commit = 0x00000004,
        Rollback = 0x00000008,
        PrePrepareComplete = 0x00000010,
        PrepareComplete = 0x00000020,
        CommitComplete = 0x00000040,
        RollbackComplete = 0x00000080,
        Recover = 0x00000100,
        SinglePhaseCommit = 0x00000200,
        DelegateCommit = 0x00000400,
        RecoverQuery = 0x00000800,
        EnlistPrepare = 0x00001000,
        LastRecover = 0x00002000,
        InDoubt = 0x00004000,
        TMOnline = 0x02000000,
        RequestOutcome = 0x20000000,
        /// <summary>
        /// Mask sets bits 0–29; ANDing a received type with it clears bits 30 and 31 and keeps
        /// every named bit, including RequestOutcome at bit 29.
        /// </summary>
        Mask = 0x3FFFFFFF
    }

    public enum KtmTransactionOutcome
    {
        /// <summary>
        /// Zero makes Undetermined the default value of an unset field.
        /// </summary>
        Undetermined = 0,
        Commited = 1,
        Aborted = 2
    }

    [Flags]
    public enum KtmTransactionManagerAccessRights
    {
        QueryInformation = 0x0001,
        SetInformation = 0x0002,
        Recover = 0x0004,
        Rename = 0x0008,
        CreateRM = 0x0010,
        BindTransaction = 0x0020,
        /// <summary>
        /// The generic values add standard-rights bits above the low word to specific bits; for
        /// example, GenericWrite 0x0002001E is 0x00020000 plus SetInformation, Recover, Rename and
        /// CreateRM (0x2+0x4+0x8+0x10).
        /// </summary>
        GenericRead = 0x00020001,
        GenericWrite = 0x0002001E,
        GenericExecute = 0x00020000,
        AllAccess = 0x000F003F,
    }

    [Flags]
    public enum KtmResourceManagerAccessRights
    {
        QueryInformation = 0x0001,
        SetInformation = 0x0002,
        Recover = 0x0004,
        Enlist = 0x0008,
        GetNotification = 0x0010,
        RegisterProtocol = 0x0020,
        CompletePropagation = 0x0040,
        GenericRead = 0x00120001,
        GenericWrite = 0x0012007E,
        GenericExecute = 0x0012005C,
        AllAccess = 0x001F007F
    }

    [Flags]
    public enum KtmTransactionAccessRights
    {
        QueryInformation = 0x0001,
        SetInformation = 0x0002,
        Enlist = 0x0004,
        Commit = 0x0008,
        Rollback = 0x0010,
        Propagate = 0x0020,
        GenericRead = 0x00120001,
        GenericWrite = 0x0012003E,
        GenericExecute = 0x00120018,
        AllAccess = 0x0012003F,
        /// <summary>
        /// 0x37 is QueryInformation, SetInformation, Enlist, Rollback and Propagate, without
        /// Commit.
        /// </summary>
        ResourceManager = 0x00120037
    }

    [Flags]
    public enum KtmEnlistmentAccessRights
    {
        QueryInformation = 0x0001,
        SetInformation = 0x0002,
        Recover = 0x0004,
        SubordinateRights = 0x0008,
        SuperiorRights = 0x0010,
        GenericRead = 0x00020001,
        GenericWrite = 0x0002001E,
        GenericExecute = 0x0002001C,
        AllAccess = 0x000F001F
    }

    /// <summary>IKernelTransaction interface exposed by .NET when enlisting with a Lightweight Transaction Manager based
    /// transaction (Vista or higher).</summary>
    [ComImport]
    [Guid("79427A2B-F895-40e0-BE79-B57DC82ED231")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IKernelTransaction
    {
        void GetHandle(out SafeKtmTransactionHandle handle);
    }
}
