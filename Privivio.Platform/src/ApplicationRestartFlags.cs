/*
 * Combinable bit flags naming when a restart is skipped; Always is zero.
 */
using System;

namespace Privivio.Platform {
	[Flags]
	public enum ApplicationRestartFlags : int {
		Always = 0x00000000,
		NotOnApplicationCrash = 0x00000001,
		NotOnApplicationHang = 0x00000002,
		NotOnSystemUpdate = 0x00000004,
		NotOnSystemReboot = 0x00000008
	}
}
