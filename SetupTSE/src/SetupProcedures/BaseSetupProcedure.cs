/*
 * Base for setup procedures: RunSetup wraps a subclass's RunSetupCore with progress reporting.
 * Only when the core step succeeds does it write the installed kit version to the registry through
 * the shared methods object. The core's errors and reboot flag are copied into a new SetupResult,
 * so a failed core leaves the registry untouched.
 */
using Core;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Interfaces.SetupProcedures;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tools;

namespace SetupTSE.SetupProcedures
{
    public abstract class BaseSetupProcedure : ISetupProcedure
    {
        protected readonly ILogger _logger;
        protected readonly IInfRepository _infRepository;
        protected readonly IBaseSetupProcedureMethods _baseMethods;

        public BaseSetupProcedure(ILogger logger, IInfRepository infRepository, IBaseSetupProcedureMethods baseMethods)
        {
            _logger = logger;
            _infRepository = infRepository;
            _baseMethods = baseMethods;
            _logger.ThrowOnNull(nameof(_logger));
            _infRepository.ThrowOnNull(nameof(_infRepository));
            _baseMethods.ThrowOnNull(nameof(_baseMethods));
        }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            var errors = new List<InternalErrorCode>();
            // A null progress is replaced by a Progress with no listeners, so the reports below
            // and those made by RunSetupCore need no null checks.
            var innerProgress = progress ?? new Progress<int>();
            var cumulatedProgress = new CumulatedProgress(innerProgress, 1);

            cumulatedProgress.Report(5);

            var needReboot = false;
            cumulatedProgress.Report(10);
            var result = await RunSetupCore(cumulatedProgress);
            errors.AddRange(result.Errors);
            needReboot = result.NeedReboot || needReboot;

            // Errors from the core are kept on both paths, so a successful result may still carry
            // them.
            if (!result.IsSuccessful) return new SetupResult(false, needReboot, errors.ToArray());
            await _baseMethods.SetInstalledVersionRegistry();
            cumulatedProgress.Report(100);
            return new SetupResult(true, needReboot, errors.ToArray());
        }

        /// <summary>
        /// Method to implement core logic of the setup.
        /// </summary>
        /// <param name="progress">Progress for your setup used for user experience.</param>
        /// <returns>ISetupResult</returns>
        protected abstract Task<ISetupResult> RunSetupCore(CumulatedProgress progress);
    }
}
