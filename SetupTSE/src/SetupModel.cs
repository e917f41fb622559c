/*
 * Runs the setup procedure that the configured mode asks for and raises its progress as
 * ProgressChanged. A driver install is refused on an unsupported platform, and one that needs a
 * reboot leaves the reboot-pending flag set for the next start.
 */
using System;
using System.Threading.Tasks;
using Core;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Enums;
using Interfaces.SetupProcedures;
using NLog;
using Tools;

namespace SetupTSE
{
    /// <summary>
    /// Besides the injected services, the only state is the ProgressChanged event; between runs,
    /// nothing persists here except the reboot-pending flag written through IRebootPendingApi.
    /// </summary>
    public class SetupModel : ISetupModel
    {
        private readonly ILogger _logger;
        private readonly ISetupProceduresRepository _proceduresRepository;
        private readonly IPlatformConfiguration _platformConfiguration;
        private readonly IInfRepository _infRepository;
        private readonly IDowngradeGuard _downgradeGuard;
        private readonly IRebootPendingApi _rebootPendingApi;

        public SetupModel(ILogger logger, ISetupProceduresRepository proceduresRepository, IPlatformConfiguration platformConfiguration,
            IInfRepository infRepository, IDowngradeGuard downgradeGuard, IRebootPendingApi rebootPendingApi)
        {
            _logger = logger;
            _proceduresRepository = proceduresRepository;
            _platformConfiguration = platformConfiguration;
            _infRepository = infRepository;
            _downgradeGuard = downgradeGuard;
            _rebootPendingApi = rebootPendingApi;
            // The fields are assigned first and checked afterwards, so a null argument still
            // throws, but the reported name is the field's, such as "_logger".
            _logger.ThrowOnNull(nameof(_logger));
            _proceduresRepository.ThrowOnNull(nameof(_proceduresRepository));
            _platformConfiguration.ThrowOnNull(nameof(_platformConfiguration));
            _infRepository.ThrowOnNull(nameof(_infRepository));
            _downgradeGuard.ThrowOnNull(nameof(_downgradeGuard));
            _rebootPendingApi.ThrowOnNull(nameof(_rebootPendingApi));
        }

        /// <summary>
        /// The Progress&lt;int&gt; built in RunSetup posts each report to the synchronization
        /// context captured at that moment, or to the thread pool if there is none, so a UI
        /// subscriber receives the reports on its own thread.
        /// </summary>
        public event EventHandler<int> ProgressChanged;

        /// <summary>
        /// Extracting drivers installs nothing, so only an install is checked against the
        /// downgrade guard.
        /// </summary>
        public async Task<bool> IsMinimalVersionConditionMet(ISetupConfig config)
        {
            if (config.ConfiguredMode == SetupMode.ExtractDrivers)
            {
                return true;
            }

            // Only installs get here: the driver version of the loaded TSE INF is checked by the
            // downgrade guard.
            return await _downgradeGuard.IsAllowedAsync(_infRepository.TseInfDocument.DriverVersion);
        }

        public async Task<ISetupResult> RunSetup(ISetupConfig config)
        {
            // The procedure is chosen before anything is logged or run, so an unsupported platform
            // or an unexpected mode throws before any work starts.
            var procedure = GetSetupProcedure(config);
            _logger.Info($"Running setup in mode {config.ConfiguredMode}");

            // Each progress value from the procedure is raised as ProgressChanged with this model
            // as the sender; the null-conditional call lets a run go ahead with no subscribers.
            var result = await procedure.RunSetup(new Progress<int>(p => ProgressChanged?.Invoke(this, p)));
            _logger.Info($"Setup finished. Successful: {result.IsSuccessful} Reboot needed: {result.NeedReboot}");

            // A failed run leaves the flag untouched even when it reports that a reboot is needed.
            if (result.IsSuccessful && result.NeedReboot)
            {
                // An install with NeedReboot set and a warning from injection still gets here,
                // because DriverSetupProcedure returns IsSuccessful true next to its warnings.
                _rebootPendingApi.IsRebootPending = true;
            }

            return result;
        }

        /// <summary>
        /// Default is the mode a plain silent run leaves, and it installs the driver.
        /// </summary>
        private ISetupProcedure GetSetupProcedure(ISetupConfig config)
        {
            switch (config.ConfiguredMode)
            {
                // Default and InstallDriver share one path, including the platform check.
                case SetupMode.Default:
                case SetupMode.InstallDriver:
                    // Only installs are checked against the platform; extracting drivers runs on
                    // any platform.
                    if (!_platformConfiguration.IsPlatformSupported)
                    {
                        throw new SetupException(InternalErrorCode.Setup_PlatformNotSupported, "Platform not supported");
                    }

                    return _proceduresRepository.GetSetupProcedure(SetupProcedure.DriverSetup);
                case SetupMode.ExtractDrivers:
                    // The cast throws InvalidCastException if the registered ExtractDriver
                    // procedure does not implement IExtractDriversSetupProcedure.
                    var extractProcedure = (IExtractDriversSetupProcedure)_proceduresRepository.GetSetupProcedure(SetupProcedure.ExtractDriver);
                    // The repository returns the same instance on every call, so the destination
                    // is set again before each extract run and follows the current config.
                    extractProcedure.DestinationRootDirectory = config.ExtractDriversRootPath;
                    return extractProcedure;
                default:
                    // Help and any other mode without a procedure end here with
                    // SetupProcedure_UnexpectedSetupMode.
                    throw new SetupException(InternalErrorCode.SetupProcedure_UnexpectedSetupMode, $"Unexpected setup mode {config.ConfiguredMode}");
            }
        }
    }
}
