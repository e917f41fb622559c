/*
 * A hardware device with its hardware and compatible IDs, device ID, name and driver; HasDriver
 * reports whether a driver is present.
 */
using System.Collections.Generic;

namespace Interfaces.Core.Hardware
{
    public interface IDevice
    {
        IEnumerable<string> CompatibleIds { get; set; }

        string DeviceId { get; set; }

        IEnumerable<string> HardwareIds { get; set; }

        string Name { get; set; }

        IDriver Driver { get; set; }

        bool HasDriver { get; }
    }
}
