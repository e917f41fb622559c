/*
 * Shared steps for setup procedures: installing a driver from an INF document, injecting driver
 * files into recovery partitions, and recording the installed kit version in the registry. The Try
 * methods wrap the throwing versions and turn exceptions into failed SetupResult values that carry
 * an error code. Callers can therefore branch on IsSuccessful instead of catching. The driver
 * injector is held lazily, so it is only created when injection actually runs.
 */
using Core;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tools;

namespace SetupTSE.SetupProcedures
{
    public class BaseSetupProcedureMethods : IBaseSetupProcedureMethods
    {
        protected readonly ILogger _logger;
        protected readonly IFileSystem _fileSystem;
        protected readonly IInfChecker _infChecker;
        protected readonly IDriverInstaller _driverInstaller;
        /// <summary>
        /// Lazy, so the injector is resolved on first use in InjectDrivers. An error while creating
        /// it then surfaces inside TryInjectDrivers and is reported like any other injection
        /// failure.
        /// </summary>
        protected readonly Lazy<IDriverInjector> _lazyDriverInjector;
        protected readonly IRegistryApi _registryApi;

        public BaseSetupProcedureMethods(ILogger logger, IFileSystem fileSystem, IInfChecker infChecker,
            IDriverInstaller driverInstaller, Lazy<IDriverInjector> driverInjector, IRegistryApi registryApi)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _infChecker = infChecker;
            _lazyDriverInjector = driverInjector;
            _driverInstaller = driverInstaller;
            _registryApi = registryApi;
            _logger.ThrowOnNull(nameof(_logger));
            _fileSystem.ThrowOnNull(nameof(_fileSystem));
            _infChecker.ThrowOnNull(nameof(_infChecker));
            _lazyDriverInjector.ThrowOnNull(nameof(_lazyDriverInjector));
            _driverInstaller.ThrowOnNull(nameof(_driverInstaller));
            _registryApi.ThrowOnNull(nameof(_registryApi));
        }

        /// <summary>
        /// A SetupException keeps its own error code, and any other exception becomes
        /// Setup_InstallationFailed. A failed result never asks for a reboot.
        /// </summary>
        public async Task<ISetupResult> TryInstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice)
        {
            try
            {
                var needRestart = await InstallDriver(infDocument, progress, forceOnDevice);
                return new SetupResult(true, needRestart, Array.Empty<InternalErrorCode>());
            }
            catch(SetupException ex)
            {
                _logger.Error(ex, "Driver installation failed");
                return new SetupResult(false, false, new[] { ex.InternalErrorCode});
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Driver installation failed");
                return new SetupResult(false, false, new[] { InternalErrorCode.Setup_InstallationFailed });
            }
        }

        public async Task<bool> InstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice)
        {
            // progress must not be null, since Report is called on it directly. The values 10 and
            // 100 bracket the whole installer call, with nothing reported in between.
            progress.Report(10);
            _logger.Info("Starting driver installation: " + infDocument.Name);
            var needRestart = await _driverInstaller.InstallDriverAsync(infDocument, forceOnDevice);
            _logger.Info($"Successful driver installation. Reboot needed: {needRestart}");
            progress.Report(100);

            return needRestart;
        }

        public async Task<ISetupResult> TryInjectDrivers(IEnumerable<string> driversPaths, IProgress<int> injectionProgress)
        {
            try
            {
                await InjectDrivers(driversPaths, injectionProgress);
                return new SetupResult(true, false, Array.Empty<InternalErrorCode>());
            }
            catch (Exception ex)
            {
                // An injection failure is logged only as a warning and returned with
                // SetupProcedure_DriverInjectionFailed. The result never requests a reboot.
                _logger.Warn(ex, "Driver injection failed");
                return new SetupResult(false, false, new[] { InternalErrorCode.SetupProcedure_DriverInjectionFailed });
            }
        }

        public Task SetInstalledVersionRegistry()
        {
            // Runs on a thread-pool thread, so any registry error surfaces only when the returned
            // task is awaited, as BaseSetupProcedure.RunSetup does.
            return Task.Run(() =>
            {
                var installingKitVersion = PackageVersions.KitVersion.ToString();
                _registryApi.SetValue(RegistryRootKeyName.LocalMachine, "SOFTWARE\\Intel\\TSE", "Version", installingKitVersion, RegistryApiValueKind.String);
            });
        }

        private Task InjectDrivers(IEnumerable<string> driversPaths, IProgress<int> injectionProgress)
        {
            _logger.Info("Starting driver(s) injection to recovery partitions");
            
            return _lazyDriverInjector.Value.InjectDriverToRecoveryPartitionsAsync(driversPaths, injectionProgress);
        }
    }
}
