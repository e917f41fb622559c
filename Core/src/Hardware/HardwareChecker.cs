/*
 * Enumerates Plug and Play devices through CIM, joins each one to its signed driver by DeviceID,
 * and reports which devices match a given set of identifiers. The async and sync paths do the same
 * work: query Win32_PnPEntity, then Win32_PnPSignedDrivers, then map both lists into Device
 * objects. Both paths store the mapped list in the shared _devices field, so whichever runs first
 * fills the cache and later calls to either path return it without querying again. Matching tries
 * HardwareIds first and falls back to CompatibleIds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Cim;
using Interfaces.Core.Cim;
using Interfaces.Core.Hardware;
using Microsoft.Management.Infrastructure;
using NLog;
using Tools;

namespace Core.Hardware
{
    public class HardwareChecker : IHardwareChecker
    {
        private ICimHelper _cimHelper;
        private ILogger _logger;


        /// <summary>
        /// Cache of mapped devices; null until the first enumeration and assigned only by the two
        /// enumeration methods, so devices that appear later are not seen by this instance.
        /// </summary>
        private IEnumerable<IDevice> _devices;


        public HardwareChecker(ILogger logger, ICimHelper cimHelper)
        {
            _cimHelper = cimHelper;
            _logger = logger;
        }

        public async Task<IEnumerable<IDevice>> GetDevicesAsync()
        {
            // Returns the cached list when present and skips both CIM queries.
            if (_devices.IsNotNull())
            {
                _logger.Info("Devices has been enumerated, using cached objects.");
                return _devices;
            }

            _logger.Info("Enumerating Win32_PnPEntity:");
            IEnumerable<CimInstance> entities = await _cimHelper.EnumeratePnPEntityAsync();
            // Count() walks the whole result just for this log line; a null result logs 0.
            _logger.Info($"Found {entities?.Count() ?? 0} entities");

            _logger.Info("Enumerating Win32_PnPSignedDrivers:");
            IEnumerable<CimInstance> drivers = await _cimHelper.EnumeratePnPSignedDriversAsync();
            _logger.Info($"Found {drivers?.Count() ?? 0} drivers");

            // Mapping runs on the thread pool through Task.Run, and its result becomes the cache.
            _devices = await Task.Run(() => MapCimInstancesToDevices(entities, drivers));

            return _devices;
        }

        /// <summary>
        /// Returns the devices whose HardwareIds or CompatibleIds share at least one string with
        /// deviceIds, using exact, case-sensitive equality. For example, a device with HardwareIds
        /// {A, B} matches deviceIds {B}, and so does a device with null HardwareIds but
        /// CompatibleIds {B}. Null or empty deviceIds return an empty list without enumerating.
        /// </summary>
        public async Task<IEnumerable<IDevice>> GetMatchedDevicesAsync(IEnumerable<string> deviceIds)
        {
            List<IDevice> result = new List<IDevice>();

            if (deviceIds == null || !deviceIds.Any())
            {
                return result;
            }

            IEnumerable<IDevice> devices = await GetDevicesAsync();

            // The loop runs as one thread-pool task; result is written only by that task and
            // returned after the task is awaited.
            await Task.Run(() =>
            {
                foreach (var device in devices)
                {
                    // some bios update packages has HardwareID set to null, but specify capab. in CompatibleID
                    var compatibleIdMatches = device.HardwareIds?.Intersect(deviceIds);

                    // No hardware ID match, including a null HardwareIds list, falls through to
                    // the compatible IDs.
                    if (compatibleIdMatches == null || !compatibleIdMatches.Any())
                    {
                        compatibleIdMatches = device.CompatibleIds?.Intersect(deviceIds);

                        if (compatibleIdMatches == null || !compatibleIdMatches.Any())
                        {
                            continue;
                        }
                    }

                    result.Add(device);
                }
            });

            return result;
        }

        /// <summary>
        /// Synchronous twin of GetMatchedDevicesAsync with the same matching rules; its enumeration
        /// shares the same cache.
        /// </summary>
        public IEnumerable<IDevice> GetMatchedDevices(IEnumerable<string> deviceIds)
        {
            List<IDevice> result = new List<IDevice>();

            if (deviceIds == null || !deviceIds.Any())
            {
                return result;
            }

            IEnumerable<IDevice> devices = GetDevices();

            foreach (var device in devices)
            {
                // some bios update packages has HardwareID set to null, but specify capab. in CompatibleID
                var compatibleIdMatches = device.HardwareIds?.Intersect(deviceIds);

                if (compatibleIdMatches == null || !compatibleIdMatches.Any())
                {
                    compatibleIdMatches = device.CompatibleIds?.Intersect(deviceIds);

                    if (compatibleIdMatches == null || !compatibleIdMatches.Any())
                    {
                        continue;
                    }
                }

                result.Add(device);
            }


            return result;
        }

        /// <summary>
        /// Synchronous counterpart of GetDevicesAsync that calls the blocking CIM queries and fills
        /// the same _devices cache.
        /// </summary>
        private IEnumerable<IDevice> GetDevices()
        {
            if (_devices.IsNotNull())
            {
                _logger.Info("Devices has been enumerated, using cached objects.");
                return _devices;
            }

            _logger.Info("Enumerating Win32_PnPEntity:");
            IEnumerable<CimInstance> entities = _cimHelper.EnumeratePnPEntity();
            _logger.Info($"Found {entities?.Count() ?? 0} entities");

            _logger.Info("Enumerating Win32_PnPSignedDrivers:");
            IEnumerable<CimInstance> drivers = _cimHelper.EnumeratePnPSignedDrivers();
            _logger.Info($"Found {drivers?.Count() ?? 0} drivers");

            _devices = MapCimInstancesToDevices(entities, drivers);

            return _devices;
        }

        /// <summary>
        /// Builds one Device for each entity that has HardwareID or CompatibleID data, and attaches
        /// a Driver when a signed-driver instance has the same DeviceID. Entities that have neither
        /// ID list are skipped, and a null or empty entity list gives an empty list.
        /// </summary>
        private IEnumerable<IDevice> MapCimInstancesToDevices(IEnumerable<CimInstance> entities, IEnumerable<CimInstance> drivers)
        {
            var devices = new List<IDevice>();

            if (entities == null || !entities.Any())
            {
                return devices;
            }

            foreach (CimInstance entity in entities)
            {
                var hwids = entity.CimInstanceProperties.GetPropertyValueAs<string[]>("HardwareID");
                var comids = entity.CimInstanceProperties.GetPropertyValueAs<string[]>("CompatibleID");
                string deviceId = entity.CimInstanceProperties.GetPropertyValueAs<string>("DeviceID");

                if (hwids == null && comids == null)
                {
                    // We most likely hit HTREE node, which does not have any info about HardwareIds
                    // This happent o some PCs with 5th gen Intel chipset,
                    // The mei test system driver is installed but not listed by CIM under DeviceID = "HTREE\\ROOT\\0"
                    // between Name = "Microsoft Software Device Root Enumerator" and
                    // Name = "Microsoft AD/RMS Info Protection Service (WCF)" which DOES have GUID in its DeviceId
                    if (!deviceId.ToUpper().Equals("HTREE\\ROOT\\0"))
                        _logger.Warn("Unable to map CimInstance to Device object: {value1}. HardwareID and CompatibleID are empty", entity);
                    continue;
                }

                var name = entity.CimInstanceProperties.GetPropertyValueAs<string>("Name");
                // SingleOrDefault throws if two driver instances share this DeviceID, which aborts
                // the whole mapping; the lookup scans every driver for each entity.
                var signedDriver = drivers?.SingleOrDefault(d => d.CimInstanceProperties.GetPropertyValueAs<string>("DeviceID") == deviceId);
                IDriver driver = null;

                if (signedDriver != null)
                {
                    string driverVerStr = signedDriver.CimInstanceProperties.GetPropertyValueAs<string>("DriverVersion");
                    string driverProvider = signedDriver.CimInstanceProperties.GetPropertyValueAs<string>("DriverProviderName");
                    // A version string that cannot be parsed is logged and replaced by new
                    // Version(), which is 0.0; for example, a null DriverVersion gives 0.0.
                    var success = System.Version.TryParse(driverVerStr, out var ver);
                    if (!success)
                    {
                        _logger.Warn($"Unable to parse {name} version: {driverVerStr}");
                    }

                    // A missing provider becomes empty text; when no signed driver matched, driver
                    // stays null and the device reports no driver.
                    driver = new Driver
                    {
                        Version = success ? ver : new System.Version(),
                        DriverProviderName = driverProvider.IsNull() ? string.Empty : driverProvider,
                    };
                }

                var device = new Device()
                {
                    HardwareIds = hwids,
                    Name = name,
                    DeviceId = deviceId,
                    CompatibleIds = comids,
                    Driver = driver
                };
                devices.Add(device);
            }

            return devices;
        }
    }
}
