/*
 * Plain data holder for one enumerated device, with its identifier lists, name and an optional
 * signed driver that HardwareChecker fills in.
 */
using System.Collections.Generic;
using Interfaces.Core.Hardware;
using Tools;

namespace Core.Hardware
{
    public class Device : IDevice
    {
        public IEnumerable<string> CompatibleIds
        {
            get;
            set;
        }

        public string DeviceId
        {
            get;
            set;
        }

        public IEnumerable<string> HardwareIds
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public IDriver Driver { get; set; }
        /// <summary>
        /// False when no signed driver was matched to the device during mapping, in which case
        /// Driver is null.
        /// </summary>
        public bool HasDriver => this.Driver.IsNotNull();

        public override string ToString()
        {
            if (HasDriver)
                Driver.ToString();

            // A null Driver interpolates as empty text, so such devices print with nothing after
            // "Driver:".
            return $"{Name}: {DeviceId} Driver: {Driver}";
        }
    }
}
