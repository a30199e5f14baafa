/*
 * Predefined registry root keys, identified by their Windows handle values.
 */
namespace Privivio.Platform
{
    /// <summary>
    /// Backed by long because values from 0x8000_0000 up exceed int.MaxValue and would not compile
    /// in an int-backed enum.
    /// </summary>
    public enum RegistryHive : long
    {
        ClassesRoot              = 0x8000_0000,
        CurrentUser              = 0x8000_0001,
        LocalMachine             = 0x8000_0002,
        Users                    = 0x8000_0003,
        PerformanceData          = 0x8000_0004,
        CurrentConfig            = 0x8000_0005,
        DynData                  = 0x8000_0006,
        CurrentUserLocalSettings = 0x8000_0007,

        PerformanceText          = 0x8000_0050,
        PerformanceNlsText       = 0x8000_0060,
    }

}
