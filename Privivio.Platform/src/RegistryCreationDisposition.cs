/*
 * Tells whether a registry key was newly created or an existing one was opened.
 */
#region

using System;

#endregion
#pragma warning disable 1591

namespace Privivio.Platform
{
    [Flags]
    internal enum RegistryCreationDisposition
    {
        CreatedNew       = 0x1,
        OpenedExisting   = 0x2,
    }

}
