/*
 * Two setup procedures: install drivers, or extract them.
 */
namespace Interfaces.Enums
{
    public enum SetupProcedure
    {
        DriverSetup,
        ExtractDriver
    }
}
