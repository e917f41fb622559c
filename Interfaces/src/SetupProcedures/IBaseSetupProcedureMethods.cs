/*
 * Shared steps for setup procedures: driver installation with progress, injection of drivers from
 * given paths, and recording the installed version in the registry. TryInstallDriver and
 * TryInjectDrivers return an ISetupResult, while InstallDriver returns only a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core.Inf;

namespace Interfaces.SetupProcedures
{
    public interface IBaseSetupProcedureMethods
    {
        Task<ISetupResult> TryInstallDriver(
            IInfDocument infDocument,
            IProgress<int> progress,
            bool forceOnDevice);

        Task<bool> InstallDriver(
            IInfDocument infDocument,
            IProgress<int> progress,
            bool forceOnDevice);

        Task<ISetupResult> TryInjectDrivers(
            IEnumerable<string> driversPaths,
            IProgress<int> injectionProgress);

        Task SetInstalledVersionRegistry();
    }
}
