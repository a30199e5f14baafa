/*
 * Registry key access masks as combinable bit flags; the Generic members are precomposed masks of
 * the single bits.
 */
#region

using System;

#endregion
#pragma warning disable 1591

namespace Privivio.Platform
{

    [Flags]
    public enum RegistryAccessRights
    {
        // Additive access flags

        GenericRead          = 131097,
        QueryValue           = 0x0001,
        EnumerateKeys        = 0x0008,
        Notify               = 0x0010,


        /// <summary>
        /// 131078 is 0x20006: StandardControl | CreateKey | SetValue, without CreateLink.
        /// </summary>
        GenericWrite         = 131078,
        CreateLink           = 0x0020,
        CreateKey            = 0x0004,
        SetValue             = 0x0002,


        GenericAll           = 983103,

        
        StandardControl      = 0x0002_0000,


        // Special access flags
        
        Wow64Key64           = 0x0100,
        Wow64Key32           = 0x0200,
    }

}
