/*
 * Declares the registry, Kernel Transaction Manager and kernel32 entry points that
 * Privivio.Platform wraps. Each advapi32 registry call returns its Win32 error code, 0 on success,
 * so none of them sets SetLastError. The kernel32 and ktmw32 calls that do set it return a BOOL or
 * a handle and leave the error for Marshal.GetLastWin32Error. The transacted registry calls take
 * the SafeKtmTransactionHandle that CreateTransaction returns, the same handle type that
 * Privivio.IO's transacted file calls use.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Privivio.Platform
{
	/// <summary>
	/// Win32 functions of the registry (advapi32), the Kernel Transaction Manager (ktmw32) and
	/// kernel32 that Privivio.Platform calls.
	/// </summary>
	internal static class NativeMethods
	{
		#region kernel32

		/// <summary>
		/// size counts characters of buffer; the result is the number of characters written, or 0
		/// on failure, and system messages end with a carriage return and line feed.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern int FormatMessageW(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);

		/// <summary>
		/// KTM transactions, managers and enlistments have no close call of their own, so their
		/// handles end through this.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Returns the previous mode so a caller can restore it; the call reports no error, hence
		/// no SetLastError.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true)]
		internal static extern int SetErrorMode(int mode);

		/// <summary>
		/// Registers commandLine for a restart after a crash or hang; the result is an HRESULT, 0
		/// on success, and a restart only follows if the process ran for at least 60 seconds.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern ComResult RegisterApplicationRestart(string commandLine, ApplicationRestartFlags flags);

		[DllImport("kernel32.dll", ExactSpelling = true)]
		internal static extern ComResult UnregisterApplicationRestart();

		#endregion

		#region advapi32

		/// <summary>
		/// Opens the HKEY_CURRENT_USER hive of the user the calling thread runs as, including one
		/// it impersonates.
		/// </summary>
		[DllImport("advapi32.dll", ExactSpelling = true)]
		internal static extern int RegOpenCurrentUser(RegistryAccessRights accessRights, out SafeRegistryKeyHandle result);

		/// <summary>
		/// A null machineName means the local computer; key is a predefined root such as
		/// HKEY_LOCAL_MACHINE, passed as a raw IntPtr because predefined keys need no closing.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegConnectRegistryW(string machineName, IntPtr key, out SafeRegistryKeyHandle result);

		[DllImport("advapi32.dll", ExactSpelling = true)]
		internal static extern int RegCloseKey(IntPtr key);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegCreateKeyExW(SafeRegistryKeyHandle key, string subKey, int reserved, string @class, RegitryKeyOptions options, RegistryAccessRights accessRights,
			IntPtr securityAttributes, out SafeRegistryKeyHandle result, out RegistryCreationDisposition disposition);

		/// <summary>
		/// The transacted create and open calls add the transaction and a reserved
		/// extendedParameter, which takes IntPtr.Zero; later calls on the key they return act
		/// inside that transaction.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegCreateKeyTransactedW(SafeRegistryKeyHandle key, string subKey, int reserved, string @class, RegitryKeyOptions options, RegistryAccessRights accessRights,
			IntPtr securityAttributes, out SafeRegistryKeyHandle result, out RegistryCreationDisposition disposition, SafeKtmTransactionHandle transaction, IntPtr extendedParameter);

		/// <summary>
		/// A null or empty subKey opens a new handle to key itself.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegOpenKeyExW(SafeRegistryKeyHandle key, string subKey, int options, RegistryAccessRights accessRights, out SafeRegistryKeyHandle result);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegOpenKeyTransactedW(SafeRegistryKeyHandle key, string subKey, int options, RegistryAccessRights accessRights, out SafeRegistryKeyHandle result,
			SafeKtmTransactionHandle transaction, IntPtr extendedParameter);

		/// <summary>
		/// Deletes only a key that has no subkeys.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegDeleteKeyW(SafeRegistryKeyHandle key, string subKey);

		/// <summary>
		/// accessRights picks the 32- or 64-bit registry view on 64-bit Windows; reserved must be
		/// 0.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegDeleteKeyExW(SafeRegistryKeyHandle key, string subKey, RegistryAccessRights accessRights, int reserved);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegDeleteKeyTransactedW(SafeRegistryKeyHandle key, string subKey, RegistryAccessRights accessRights, int reserved,
			SafeKtmTransactionHandle transaction, IntPtr extendedParameter);

		/// <summary>
		/// Deletes subKey with all its subkeys and values; a null subKey empties key but keeps it.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegDeleteTreeW(SafeRegistryKeyHandle key, string subKey);

		/// <summary>
		/// Blocks until the key's changes reach disk, which the registry otherwise does on its own
		/// schedule.
		/// </summary>
		[DllImport("advapi32.dll", ExactSpelling = true)]
		internal static extern int RegFlushKey(SafeRegistryKeyHandle key);

		/// <summary>
		/// Copies the values and subkeys of subKey, or of sourceKey itself when subKey is null,
		/// into destinationKey.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegCopyTreeW(SafeRegistryKeyHandle sourceKey, string subKey, SafeRegistryKeyHandle destinationKey);

		/// <summary>
		/// With IntPtr.Zero for data, the call only stores the data size in bytes in length, which
		/// then sizes the array of the form below; flags restricts which value types are accepted,
		/// and a value that grew in between returns ERROR_MORE_DATA with the new size.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegGetValueW(SafeRegistryKeyHandle key, string subKey, string valueName, int flags, IntPtr type, IntPtr data, ref int length);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegGetValueW(SafeRegistryKeyHandle key, string subKey, string valueName, int flags, out RegistryValueType type, [Out] byte[] data, ref int length);

		/// <summary>
		/// length is the data size in bytes and string types count their terminating null, so "ab"
		/// as REG_SZ takes 6 bytes.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegSetKeyValueW(SafeRegistryKeyHandle key, string subKey, string valueName, RegistryValueType type, byte[] data, int length);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegDeleteKeyValueW(SafeRegistryKeyHandle key, string subKey, string valueName);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegSetValueExW(SafeRegistryKeyHandle key, string valueName, IntPtr reserved, RegistryValueType type, byte[] data, int length);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegDeleteValueW(SafeRegistryKeyHandle key, string valueName);

		/// <summary>
		/// Sizes the data as RegGetValueW does, but string data read this way may lack its
		/// terminating null, so the reader must allow for that.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegQueryValueExW(SafeRegistryKeyHandle key, string valueName, IntPtr reserved, IntPtr type, IntPtr data, ref int length);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegQueryValueExW(SafeRegistryKeyHandle key, string valueName, IntPtr reserved, out RegistryValueType type, [Out] byte[] data, ref int length);

		/// <summary>The form that asks for the subkey count and the longest subkey name and class.</summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegQueryInfoKeyW(SafeRegistryKeyHandle key, IntPtr @class, IntPtr classLength, IntPtr reserved, out int subKeyCount, out int maxSubKeyLength,
			out int maxClassLength, IntPtr valueCount, IntPtr maxValueNameLength, IntPtr maxValueLength, IntPtr securityDescriptorLength, IntPtr lastWriteTime);

		/// <summary>The form that asks for the value count and the longest value name and data.</summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegQueryInfoKeyW(SafeRegistryKeyHandle key, IntPtr @class, IntPtr classLength, IntPtr reserved, IntPtr subKeyCount, IntPtr maxSubKeyLength,
			IntPtr maxClassLength, out int valueCount, out int maxValueNameLength, out int maxValueLength, IntPtr securityDescriptorLength, IntPtr lastWriteTime);

		/// <summary>
		/// nameLength and classLength count characters: the array sizes on input and the lengths
		/// without the null on output, so a 5-character name comes back as 5; index counts up from
		/// 0 until ERROR_NO_MORE_ITEMS.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegEnumKeyExW(SafeRegistryKeyHandle key, int index, [Out] char[] name, ref int nameLength, IntPtr reserved, [Out] char[] @class, ref int classLength,
			out FILETIME lastWriteTime);

		/// <summary>
		/// nameLength counts characters and dataLength counts bytes; the maximum name length from
		/// RegQueryInfoKeyW leaves out the null, so the name array needs one more character.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int RegEnumValueW(SafeRegistryKeyHandle key, int index, [Out] char[] name, ref int nameLength, IntPtr reserved, out RegistryValueType type, [Out] byte[] data,
			ref int dataLength);

		#endregion

		#region ktmw32

		/// <summary>
		/// doNotPromote fills the create-options word; isolationLevel and isolationFlags are
		/// reserved and take IntPtr.Zero, timeout is in milliseconds with 0 meaning no limit, and a
		/// failure comes back as an invalid handle.
		/// </summary>
		[DllImport("ktmw32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmTransactionHandle CreateTransaction(IntPtr securityAttributes, IntPtr unitOfWork, [MarshalAs(UnmanagedType.Bool)] bool doNotPromote,
			IntPtr isolationLevel, IntPtr isolationFlags, int timeout, string description);

		/// <summary>
		/// id is the Guid that GetTransactionId reports for a handle.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmTransactionHandle OpenTransaction(KtmTransactionAccessRights accessRights, ref Guid id);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetTransactionId(SafeKtmTransactionHandle transaction, out Guid id);

		/// <summary>
		/// outcome tells whether the transaction is still undetermined, committed or aborted; the
		/// isolation arguments are reserved.
		/// </summary>
		[DllImport("ktmw32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetTransactionInformation(SafeKtmTransactionHandle transaction, out KtmTransactionOutcome outcome, IntPtr isolationLevel, IntPtr isolationFlags,
			out int timeout, int bufferLength, StringBuilder description);

		/// <summary>
		/// Changes the timeout and description of an open transaction; the isolation arguments are
		/// reserved and take IntPtr.Zero.
		/// </summary>
		[DllImport("ktmw32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetTransactionInformation(SafeKtmTransactionHandle transaction, IntPtr isolationLevel, IntPtr isolationFlags, int timeout, string description);

		/// <summary>
		/// Waits for the outcome; the Async form returns at once, and the outcome can be read later
		/// through GetTransactionInformation.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CommitTransaction(SafeKtmTransactionHandle transaction);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CommitTransactionAsync(SafeKtmTransactionHandle transaction);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RollbackTransaction(SafeKtmTransactionHandle transaction);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RollbackTransactionAsync(SafeKtmTransactionHandle transaction);

		/// <summary>
		/// isVolatile fills the create-options word and asks for a manager without a log, in which
		/// case logFileName must be null; commitStrength is reserved.
		/// </summary>
		[DllImport("ktmw32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmTransactionManagerHandle CreateTransactionManager(IntPtr securityAttributes, string logFileName, [MarshalAs(UnmanagedType.Bool)] bool isVolatile,
			IntPtr commitStrength);

		[DllImport("ktmw32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmTransactionManagerHandle OpenTransactionManager(string logFileName, KtmTransactionManagerAccessRights accessRights, IntPtr openOptions);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmTransactionManagerHandle OpenTransactionManagerById(ref Guid id, KtmTransactionManagerAccessRights accessRights, IntPtr openOptions);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RecoverTransactionManager(SafeKtmTransactionManagerHandle transactionManager);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetTransactionManagerId(SafeKtmTransactionManagerHandle transactionManager, out Guid id);

		/// <summary>
		/// Reads the manager's virtual clock, the kind of value the enlistment calls below take.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetCurrentClockTransactionManager(SafeKtmTransactionManagerHandle transactionManager, out long clock);

		/// <summary>
		/// id names the resource manager for recovery and for OpenResourceManager; isVolatile fills
		/// the create-options word.
		/// </summary>
		[DllImport("ktmw32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmResourceManagerHandle CreateResourceManager(IntPtr securityAttributes, ref Guid id, [MarshalAs(UnmanagedType.Bool)] bool isVolatile,
			SafeKtmTransactionManagerHandle transactionManager, string description);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmResourceManagerHandle OpenResourceManager(KtmResourceManagerAccessRights accessRights, SafeKtmTransactionManagerHandle transactionManager, ref Guid id);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RecoverResourceManager(SafeKtmResourceManagerHandle resourceManager);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetNotificationResourceManager(SafeKtmResourceManagerHandle resourceManager, IntPtr notification, int notificationLength, int timeout,
			out int returnLength);

		/// <summary>
		/// notificationMask chooses which protocol steps notify the resource manager; isSuperior
		/// fills the create-options word, and enlistmentKey is handed back with each notification.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmEnlistmentHandle CreateEnlistment(IntPtr securityAttributes, SafeKtmResourceManagerHandle resourceManager, SafeKtmTransactionHandle transaction,
			KtmEnlistmentNotificationType notificationMask, [MarshalAs(UnmanagedType.Bool)] bool isSuperior, IntPtr enlistmentKey);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern SafeKtmEnlistmentHandle OpenEnlistment(KtmEnlistmentAccessRights accessRights, SafeKtmResourceManagerHandle resourceManager, ref Guid id);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetEnlistmentId(SafeKtmEnlistmentHandle enlistment, out Guid id);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RecoverEnlistment(SafeKtmEnlistmentHandle enlistment, IntPtr enlistmentKey);

		// The enlistment calls take the virtual clock by reference, or a null pointer in its place.

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrePrepareComplete(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		/// <summary>
		/// The Complete calls are the resource manager's replies once it has finished the matching
		/// notification: pre-prepare, prepare, commit or rollback.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrePrepareComplete(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrepareComplete(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrepareComplete(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CommitComplete(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CommitComplete(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RollbackComplete(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RollbackComplete(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		/// <summary>
		/// The Enlistment calls run the other way: a superior enlistment uses them to start each
		/// phase.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrePrepareEnlistment(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrePrepareEnlistment(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrepareEnlistment(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PrepareEnlistment(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CommitEnlistment(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CommitEnlistment(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RollbackEnlistment(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RollbackEnlistment(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		/// <summary>
		/// Reports that the enlistment made no changes, so it takes no part in the remaining
		/// phases.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool ReadOnlyEnlistment(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool ReadOnlyEnlistment(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		/// <summary>
		/// Declines a single-phase commit, so the transaction goes through the full two-phase
		/// protocol.
		/// </summary>
		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SinglePhaseReject(SafeKtmEnlistmentHandle enlistment, ref long virtualClock);

		[DllImport("ktmw32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SinglePhaseReject(SafeKtmEnlistmentHandle enlistment, IntPtr virtualClock);

		#endregion
	}
}
