/*
 * Installs the TSE driver from the INF that the repository loaded, then injects it into the
 * recovery images. The install is forced onto the device, so a downgrade goes through. A failed
 * injection does not fail the run: it is carried as a warning next to the install's reboot flag.
 */
using System.Linq;
using System.Threading.Tasks;
using Core;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Interfaces.SetupProcedures;
using NLog;

namespace SetupTSE.SetupProcedures
{
    public class DriverSetupProcedure : BaseSetupProcedure
    {
        public DriverSetupProcedure(ILogger logger, IInfRepository infRepository, IBaseSetupProcedureMethods baseMethods)
            : base(logger, infRepository, baseMethods)
        {
        }

        protected override async Task<ISetupResult> RunSetupCore(CumulatedProgress progress)
        {
            var infDocument = _infRepository.TseInfDocument;
            if (infDocument == null || !infDocument.IsLoaded)
            {
                throw new SetupException(InternalErrorCode.Setup_InfDocumentNotLoaded, "TSE inf document is not loaded.");
            }

            var installResult = await _baseMethods.TryInstallDriver(infDocument, progress.GetStepProgress(10, 60), true);
            if (!installResult.IsSuccessful)
            {
                return installResult;
            }

            var injectionResult = await _baseMethods.TryInjectDrivers(new[] { infDocument.Path }, progress.GetStepProgress(60, 100));
            return new SetupResult(true, installResult.NeedReboot, installResult.Errors.Concat(injectionResult.Errors).ToArray());
        }
    }
}
