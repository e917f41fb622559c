/*
 * Setup run modes; Default is the first member, so a SetupMode that is never set is Default.
 */
namespace Interfaces.Core
{
    public enum SetupMode
    {
        Default,
        Help,
        InstallDriver,
        ExtractDrivers
    }
}
