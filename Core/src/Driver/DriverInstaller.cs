/*
 * Installs a driver from an INF document through the native installer on a thread-pool thread,
 * turning the native return code into either a reboot-required flag or a DriverInstallerException.
 */
using System;
using System.Threading.Tasks;

using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;

using NLog;

using Tools;

namespace Core.Driver
{
    public class DriverInstaller : IDriverInstaller
    {
        private readonly ILogger _logger;
        private readonly INativeDriverInstaller _nativeDriverInstaller;

        public DriverInstaller(ILogger logger, INativeDriverInstaller nativeDriverInstaller)
        {
            _logger = logger;
            _nativeDriverInstaller = nativeDriverInstaller;

            _logger.ThrowOnNull(nameof(_logger));
            _nativeDriverInstaller.ThrowOnNull(nameof(_nativeDriverInstaller));
        }

        public async Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice)
        {
            // Runs the blocking native install off the caller's thread; a DriverInstallerException
            // surfaces when the task is awaited.
            return await Task.Run(() => InstallDriver(infDocument, forceOnDevice));
        }

        private bool InstallDriver(IInfDocument infDocument, bool forceOnDevice)
        {
            // The raw native result is cast to WindowsError, and rebootRequired comes back from
            // the native call through the out parameter.
            var error = (WindowsError)_nativeDriverInstaller.InstallDriver(infDocument.Path, forceOnDevice, out var rebootRequired);

            if (error != WindowsError.SUCCESS)
            {
                // Logged as the code's hex value before deciding whether the code is fatal.
                _logger.Warn($"Native Install Driver failed. ErrorCode: 0x{error:X}. Inf: {infDocument.Name}");

                // NO_MORE_ITEMS is treated as success because the same driver is already
                // present; every other nonzero code aborts the install.
                if (error == WindowsError.NO_MORE_ITEMS)
                {
                    _logger.Warn("Same driver is already installed. Ignoring installation return code.");
                }
                else
                {
                    throw new DriverInstallerException(
                        InternalErrorCode.DriverInstaller_DriverInstallFailed, 
                        $"Driver installation failed (0x{error:X}).");
                }
            }

            // With NO_MORE_ITEMS this still returns whatever rebootRequired the native call
            // produced.
            return rebootRequired;
        }
    }
}
