using Interfaces.Enums;

namespace Interfaces.SetupProcedures
{
    /// <summary>
    /// Hands out the setup procedure registered for a procedure kind.
    /// </summary>
    public interface ISetupProceduresRepository
    {
        ISetupProcedure GetSetupProcedure(SetupProcedure procedure);
    }
}
