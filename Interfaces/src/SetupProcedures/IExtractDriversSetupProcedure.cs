/*
 * A setup procedure that also carries a settable destination root directory.
 */
namespace Interfaces.SetupProcedures
{
    public interface IExtractDriversSetupProcedure : ISetupProcedure
    {
        string DestinationRootDirectory { get; set; }
    }
}
