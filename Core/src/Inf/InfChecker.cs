/*
 * Decides whether a driver INF applies to this machine. It passes the INF's device IDs to the
 * hardware checker and answers true when any device matches. Along the way it logs the IDs
 * searched and the devices found.
 */
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tools;

namespace Core.Inf
{
    public class InfChecker : IInfChecker
    {
        private readonly ILogger _logger;
        private readonly IHardwareChecker _hardwareChecker;

        public InfChecker(ILogger logger, IHardwareChecker hardwareChecker)
        {
            _logger = logger;
            _hardwareChecker = hardwareChecker;
        }

        public async Task<bool> CanBeInstalledAsync(IInfDocument document)
        {
            document.ThrowOnNull(nameof(document));

            var devices = await GetInfMatchingDevicesAsync(document);
            return devices.Any();
        }

        private async Task<IEnumerable<IDevice>> GetInfMatchingDevicesAsync(IInfDocument document)
        {
            _logger.Info($"Checking if {document.Name} match platform");

            var deviceIds = document.DeviceIds;
            // Logs each device ID on its own line, after a leading newline so the list starts
            // below the log prefix.
            _logger.Info(Environment.NewLine + string.Join(Environment.NewLine, deviceIds));
            var matchedDevices = await _hardwareChecker.GetMatchedDevicesAsync(deviceIds);

            // The matched sequence is returned as is in both branches; only the log text differs.
            if (matchedDevices.Any())
            {
                _logger.Info("Matching device(s):");
                _logger.Info(string.Join(Environment.NewLine, matchedDevices));
            }
            else
            {
                _logger.Info("No matching device found.");
            }
            return matchedDevices;
        }
    }
}
