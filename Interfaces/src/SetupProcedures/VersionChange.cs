/*
 * How the installed version changes; Unknown is the first member, so it is the default.
 */
namespace Interfaces.SetupProcedures
{
    public enum VersionChange
    {
        Unknown,
        Upgrade,
        Downgrade,
        Clean
    }
}
