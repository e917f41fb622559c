/*
 * Records a minimum allowed version and a required-features mask in the LocalMachine registry, and
 * later checks a version about to be installed against them. Install writes both values. IsAllowed
 * reads them back, first rejecting a lower version and then rejecting any required feature bit
 * that PROVIDED_FEATURES lacks. Both methods log and swallow every exception, so registry failures
 * never block setup: Install only warns, and IsAllowed returns true. The Async variants run the
 * same code on the thread pool.
 */
using System;
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.SystemApi;
using NLog;
using Tools;

namespace Core.DowngradeGuard
{
    public class RegDowngradeGuard : IDowngradeGuard
    {
        /// <summary>
        /// Written to the registry as Major.Minor only, so any Build or Revision part would be
        /// dropped.
        /// </summary>
        private static readonly Version MIN_DOWNGRADE_VERSION = new Version("17.5");
        private const DowngradeRequiredFeatures REQUIRED_FEATURES = DowngradeRequiredFeatures.None;
        private const DowngradeRequiredFeatures PROVIDED_FEATURES = DowngradeRequiredFeatures.None;

        private readonly ILogger _logger;
        private readonly IRegistryApi _regApi;
        private const string _relativeRstRegKeyPath = @"SOFTWARE\Intel\RST";
        private const string _downgradeVersionValueName = "DowngradeAllowedVersion";
        private const string _downgradeRequiredFeatures = "DowngradeRequiredFeatures";

        public RegDowngradeGuard(ILogger logger, IRegistryApi regApi)
        {
            _logger = logger;
            _regApi = regApi;

            _logger.ThrowOnNull(nameof(logger));
            _regApi.ThrowOnNull(nameof(regApi));
        }

        public void Install()
        {
            try
            {
                // The version is stored as a string, which IsAllowed later reads back with
                // Version.TryParse.
                _regApi.SetValue(
                    RegistryRootKeyName.LocalMachine,
                    _relativeRstRegKeyPath,
                    _downgradeVersionValueName,
                    $"{MIN_DOWNGRADE_VERSION.Major}.{MIN_DOWNGRADE_VERSION.Minor}",
                    RegistryApiValueKind.String);
                // A DWord of 0 means no required features, which is the only mask IsAllowed
                // accepts while PROVIDED_FEATURES is None.
                _regApi.SetValue(
                    RegistryRootKeyName.LocalMachine,
                    _relativeRstRegKeyPath,
                    _downgradeRequiredFeatures,
                    0u,
                    RegistryApiValueKind.DWord);
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to write downgrade guard requirements to registry. Ignoring. Exception: " + e.Message);
            }
        }

        public async Task InstallAsync()
        {
            await Task.Run(() => { Install(); });
        }

        public bool IsAllowed(Version installingVersion)
        {
            try
            {
                Version regVersion = null;
                var regFeatures = DowngradeRequiredFeatures.None;

                // A missing value and a value that is not a string both give null here, and in
                // either case the version check is skipped.
                var versionString = _regApi.GetValue(RegistryRootKeyName.LocalMachine,
                    _relativeRstRegKeyPath,
                    _downgradeVersionValueName) as string;
                if (versionString != null)
                {
                    if (!Version.TryParse(versionString, out regVersion))
                    {
                        _logger.Warn($"Couldn't parse DowngradeAllowedVersion string {versionString}. Version check will be skipped.");
                    }
                }
                else
                {
                    _logger.Warn("Downgrade allowed version registry entry was not found. Skipping downgrade version check.");
                }

                if (regVersion.IsNotNull() && regVersion > installingVersion)
                {
                    _logger.Warn($"Installing version ({installingVersion}) does not meet downgrade version requirement ({regVersion}+)");
                    return false;
                }

                // The default None covers a missing value. The stored number is converted to the
                // enum's underlying type before the cast, and a non-numeric value throws into the
                // catch below.
                regFeatures = (DowngradeRequiredFeatures)Convert.ChangeType(
                    _regApi.GetValue(RegistryRootKeyName.LocalMachine, _relativeRstRegKeyPath, _downgradeRequiredFeatures, DowngradeRequiredFeatures.None),
                    Enum.GetUnderlyingType(typeof(DowngradeRequiredFeatures)));
                // Passes only when every required bit is provided. With PROVIDED_FEATURES at None,
                // a stored 1 gives 1 & 0 = 0, which differs from 1, so any nonzero mask rejects.
                if ((regFeatures & PROVIDED_FEATURES) != regFeatures)
                {
                    _logger.Warn($"Driver being installed does not have all required features: \nRequired: {regFeatures}\nInstalling: {REQUIRED_FEATURES}");
                    return false;
                }

                _logger.Info("Downgrade check passed.");
                return true;
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to check downgrade requirements due to exception. Ignoring. " + e.Message);
                return true;
            }
        }

        public async Task<bool> IsAllowedAsync(Version installingVersion)
        {
            return await Task.Run(() => IsAllowed(installingVersion));
        }
    }
}
