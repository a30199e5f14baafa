using System;
using System.Diagnostics;
namespace Privivio.Platform {
	public static class Registry {
		/// <summary>
		/// Predefined hive keys are built from pseudo handle values, not from opened handles. They
		/// are shared static instances, so a caller disposing one affects every user of it.
		/// </summary>
		static readonly RegistryKey _classesRootKey = new RegistryKey(new IntPtr((long)RegistryHive.ClassesRoot), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _currentUserKey = new RegistryKey(new IntPtr((long)RegistryHive.CurrentUser), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _localMachineKey = new RegistryKey(new IntPtr((long)RegistryHive.LocalMachine), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _usersKey = new RegistryKey(new IntPtr((long)RegistryHive.Users), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _performanceDataKey = new RegistryKey(new IntPtr((long)RegistryHive.PerformanceData), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _currentConfigKey = new RegistryKey(new IntPtr((long)RegistryHive.CurrentConfig), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _dynDataKey = new RegistryKey(new IntPtr((long)RegistryHive.DynData), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _currentUserLocalSettingsKey = new RegistryKey(new IntPtr((long)RegistryHive.CurrentUserLocalSettings), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _performanceTextKey = new RegistryKey(new IntPtr((long)RegistryHive.PerformanceText), RegistryAccessRights.GenericRead);
		static readonly RegistryKey _performanceNlsTextKey = new RegistryKey(new IntPtr((long)RegistryHive.PerformanceNlsText), RegistryAccessRights.GenericRead);
		[DebuggerStepThrough]
		public static RegistryKey GetCurrentThreadUserKey() {
			SafeRegistryKeyHandle handle;
			NativeResult.ThrowOnWin32Error(NativeMethods.RegOpenCurrentUser(RegistryAccessRights.GenericAll, out handle));
			return new RegistryKey(handle, RegistryAccessRights.GenericAll);
		}
		[DebuggerStepThrough]
		public static RegistryKey OpenLocal(RegistryHive hive) {
			// Casting the hive to int for this key, where the static fields cast to long, changes
			// the pointer value if the hive value does not fit in an int.
			return new RegistryKey(new IntPtr((int)hive), RegistryAccessRights.GenericRead);
		}
		[DebuggerStepThrough]
		public static RegistryKey OpenRemote(string machineName, RegistryHive hive) {
			SafeRegistryKeyHandle handle;
			// The caller owns the remote key and must dispose it.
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
