using Microsoft.Win32.SafeHandles;
using Privivio;
using System;

namespace Privivio.Platform
{
	/// <summary>
	/// Provides methods to restart applications after a system reboot.
	/// </summary>
	public static class ApplicationRestartManager
	{
		/// <summary>
		/// Registers your application for restart after a reboot.
		/// </summary>
		public static void Register(string commandLineArgs, ApplicationRestartFlags flags)
		{
			// The restart API exists only from Vista on, so on older systems this call does
			// nothing and does not throw.
			if (Environment.OSVersion.Version >= OSVersion.WindowsVista)
			{
				NativeResult.ThrowOnComError(NativeMethods.RegisterApplicationRestart(commandLineArgs, flags));
			}
		}

		/// <summary>
		/// Call this function to ensure an application is <b>not</b> restarted when system is restarted by Windows Update.
		/// </summary>
		public static void Unregister()
		{
			if (Environment.OSVersion.Version >= OSVersion.WindowsVista)
			{
				// On systems before Vista nothing was registered, so there is nothing to undo and
				// the call is skipped.
				NativeResult.ThrowOnComError(NativeMethods.UnregisterApplicationRestart());
			}
		}
	}
}
