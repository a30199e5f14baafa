/*
 * Named major.minor Version values for Windows releases that code can compare with other Version
 * values.
 */
namespace Privivio.Platform
{
    using System;

    public static class OSVersion
    {
        public static readonly Version Windows2000 = new Version(5, 0);
        public static readonly Version WindowsXP32 = new Version(5, 1);
        /// <summary>
        /// WindowsXP64, WindowsServer2003 and WindowsServer2003R2 all hold 5.2, and the Vista/2008
        /// and Seven/2008 R2 pairs also match, so Version comparisons treat these names alike.
        /// </summary>
        public static readonly Version WindowsXP64 = new Version(5, 2);
        public static readonly Version WindowsServer2003 = new Version(5, 2);
        public static readonly Version WindowsServer2003R2 = new Version(5, 2);
        public static readonly Version WindowsVista = new Version(6, 0);
        public static readonly Version WindowsServer2008 = new Version(6, 0);
        public static readonly Version WindowsSeven = new Version(6, 1);
        public static readonly Version WindowsServer2008R2 = new Version(6, 1);
    }
}
