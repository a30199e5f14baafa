/*
 * Static entry points to registry keys. The predefined local hives are opened once at type
 * initialization and cached, and each property returns its cached instance.
 * GetCurrentThreadUserKey opens the user hive for the calling thread, and OpenRemote connects to a
 * hive on another machine. Local keys wrap the predefined handle value itself with read access.
 * The other two methods get a handle from a native call and throw on any result other than
 * success.
 */
using System;
using System.Diagnostics;
namespace Privivio.Platform {
	public static class Registry {
		/// <summary>
		/// Each field is built once during type initialization, without any native call made here,
		/// and its property always returns that same instance.
		/// </summary>
		static readonly RegistryKey _classesRootKey = OpenLocal(RegistryHive.ClassesRoot);
		static readonly RegistryKey _currentUserKey = OpenLocal(RegistryHive.CurrentUser);
		static readonly RegistryKey _localMachineKey = OpenLocal(RegistryHive.LocalMachine);
		static readonly RegistryKey _usersKey = OpenLocal(RegistryHive.Users);
		static readonly RegistryKey _performanceDataKey = OpenLocal(RegistryHive.PerformanceData);
		static readonly RegistryKey _currentConfigKey = OpenLocal(RegistryHive.CurrentConfig);
		static readonly RegistryKey _dynDataKey = OpenLocal(RegistryHive.DynData);
		static readonly RegistryKey _currentUserLocalSettingsKey = OpenLocal(RegistryHive.CurrentUserLocalSettings);
		static readonly RegistryKey _performanceTextKey = OpenLocal(RegistryHive.PerformanceText);
		static readonly RegistryKey _performanceNlsTextKey = OpenLocal(RegistryHive.PerformanceNlsText);
		[DebuggerStepThrough]
		public static RegistryKey GetCurrentThreadUserKey() {
			SafeRegistryKeyHandle handle;
			NativeResult.ThrowOnWin32Error(NativeMethods.RegOpenCurrentUser(RegistryAccessRights.GenericAll, out handle));
			return new RegistryKey(handle, RegistryAccessRights.GenericAll);
		}
		[DebuggerStepThrough]
		public static RegistryKey OpenLocal(RegistryHive hive) {
			// Casting the hive to int sign-extends it, as Windows' predefined handles are, and
			// keeps it within a 32-bit pointer.
			return new RegistryKey(new IntPtr((int)hive), RegistryAccessRights.GenericRead);
		}
		[DebuggerStepThrough]
		public static RegistryKey OpenRemote(string machineName, RegistryHive hive) {
			SafeRegistryKeyHandle handle;
			NativeResult.ThrowOnWin32Error(NativeMethods.RegConnectRegistryW(machineName, new IntPtr((int)hive), out handle));
			return new RegistryKey(handle, RegistryAccessRights.GenericRead);
		}
		public static RegistryKey ClassesRootKey { [DebuggerStepThrough] get { return _classesRootKey; } }
		public static RegistryKey CurrentUserKey { [DebuggerStepThrough] get { return _currentUserKey; } }
		public static RegistryKey LocalMachineKey { [DebuggerStepThrough] get { return _localMachineKey; } }
		public static RegistryKey UsersKey { [DebuggerStepThrough] get { return _usersKey; } }
		public static RegistryKey PerformanceDataKey { [DebuggerStepThrough] get { return _performanceDataKey; } }
		public static RegistryKey CurrentConfigKey { [DebuggerStepThrough] get { return _currentConfigKey; } }
		public static RegistryKey DynDataKey { [DebuggerStepThrough] get { return _dynDataKey; } }
		public static RegistryKey CurrentUserLocalSettingsKey { [DebuggerStepThrough] get { return _currentUserLocalSettingsKey; } }
		public static RegistryKey PerformanceTextKey { [DebuggerStepThrough] get { return _performanceTextKey; } }
		public static RegistryKey PerformanceNlsTextKey { [DebuggerStepThrough] get { return _performanceNlsTextKey; } }
	}
}
