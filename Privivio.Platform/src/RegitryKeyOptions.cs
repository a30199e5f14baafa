/*
 * Bit flags for options applied when creating a registry key; None sets no option.
 */
#region

using System;

#endregion
#pragma warning disable 1591

namespace Privivio.Platform
{

    [Flags]
    public enum RegitryKeyOptions
    {
        None           = 0x0000,
        Volatile       = 0x0001,
        SymbolicLink   = 0x0002,

        BackupRestore  = 0x0004,
    }

}
