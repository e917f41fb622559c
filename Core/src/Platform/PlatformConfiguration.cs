using System;
using System.Linq;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.SetupProcedures;
using Tools;

namespace Core.Platform
{
    /// <summary>
    /// Records whether the packaged driver can be installed on this machine and how its version
    /// compares with the driver already present.
    /// </summary>
    public class PlatformConfiguration : IPlatformConfiguration
    {
        private readonly IInfRepository _infRepository;
        private readonly IInfChecker _infChecker;
        private readonly IHardwareChecker _hardwareChecker;

        private VersionChange? _baseDriverVersionChange;
        private bool? _isPlatformSupported;

        public PlatformConfiguration(IInfRepository infRepository, IInfChecker infChecker,
            IHardwareChecker hardwareChecker)
        {
            _infRepository = infRepository;
            _infChecker = infChecker;
            _hardwareChecker = hardwareChecker;
            _infRepository.ThrowOnNull(nameof(_infRepository));
            _infChecker.ThrowOnNull(nameof(_infChecker));
            _hardwareChecker.ThrowOnNull(nameof(_hardwareChecker));
        }

        public bool IsPlatformSupported
        {
            get
            {
                if (_isPlatformSupported.IsNull())
                {
                    // DetectPlatformConfigurationAsync must have run first; reading this before
                    // then throws.
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "Version change not evaluated");
                }

                return _isPlatformSupported.Value;
            }
        }

        public VersionChange VersionChange
        {
            get
            {
                if (_baseDriverVersionChange.IsNull())
                {
                    // The returned task is not awaited. The Unknown value set synchronously at
                    // the start of SetVersionChange is what gets read unless the device check
                    // finishes synchronously.
                    SetVersionChange();
                }

                return _baseDriverVersionChange.Value;
            }
        }

        public async Task DetectPlatformConfigurationAsync()
        {
            bool isSupported = await _infChecker.CanBeInstalledAsync(_infRepository.TseInfDocument);

            _isPlatformSupported = isSupported;

            await SetVersionChange();
        }

        private async Task SetVersionChange()
        {
            // Gives Unknown until the comparison finishes, and keeps it if the lookup throws.
            _baseDriverVersionChange = VersionChange.Unknown;

            // Only the first matched device is compared.
            IDevice device = (await _hardwareChecker.GetMatchedDevicesAsync(_infRepository.TseInfDocument.DeviceIds))
                .FirstOrDefault();

            _baseDriverVersionChange = CompareDeviceAndInfVersions(_infRepository.TseInfDocument, device);
        }

        private VersionChange CompareDeviceAndInfVersions(IInfDocument infDocument, IDevice device)
        {
            // A device whose driver is not Intel's, or that has no driver, counts as Clean, so
            // no version change is reported for it.
            if (device.IsNotNull())
                if (device.HasDriver && device.Driver.IsIntel)
                {
                    if (infDocument.DriverVersion < device.Driver.Version)
                    {
                        //inf versions is OLDER than current driver
                        return VersionChange.Downgrade;
                    }
                    else if (infDocument.DriverVersion > device.Driver.Version)
                    {
                        //inf versions is NEWER than current driver
                        return VersionChange.Upgrade;
                    }
                    else
                    {
                        //inf version is SAME as current driver
                        return VersionChange.Clean;
                    }
                }
                else
                {
                    return VersionChange.Clean;
                }
            else
            {
                return VersionChange.Unknown;
            }
        }
    }
}
