/*
 * Registry value data types, numbered as the Windows REG_* type codes.
 */
#region

using System;

#endregion
#pragma warning disable 1591

namespace Privivio.Platform
{

    public enum RegistryValueType
    {
        None              = 0,
        String            = 1,
        ExpandString      = 2,
        Binary            = 3,

        /// <summary>
        /// Int32LE and Int32BE both hold four-byte integers and differ only in byte order.
        /// </summary>
        Int32LE           = 4,
        Int32BE           = 5,

        Link              = 6,
        MultiString       = 7,

        ResourceList      = 8,
        ResourceDescriptor= 9,
        ResourceRequirements=10,

        Int64LE           = 11,
    }

}
