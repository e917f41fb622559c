/*
 * Holds a device's signed driver version and provider name; IsIntel looks for "intel" in the
 * lowercased provider name.
 */
using System;
using Interfaces.Core.Hardware;

namespace Core.Hardware
{
    public class Driver : IDriver
    {
        public Version Version
        {
            get;
            set;
        }

        public string DriverProviderName
        {
            get;
            set;
        }

        public bool IsIntel => DriverProviderName.ToLower().Contains("intel");

        public override string ToString()
        {
            return $"{DriverProviderName} {Version}";
        }
    }
}
