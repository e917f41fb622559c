/*
 * Setup model: checks a minimal version condition, runs setup from an ISetupConfig, and raises
 * integer progress events.
 */
using System;
using System.Threading.Tasks;
using Interfaces.SetupProcedures;

namespace Interfaces
{
    public interface ISetupModel
    {
        event EventHandler<int> ProgressChanged;

        Task<bool> IsMinimalVersionConditionMet(ISetupConfig config);

        Task<ISetupResult> RunSetup(ISetupConfig config);
    }
}
