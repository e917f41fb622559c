/*
 * Driver details: version, provider name, and a read-only IsIntel check.
 */
using System;

namespace Interfaces.Core.Hardware
{
    public interface IDriver
    {
        Version Version { get; set; }

        string DriverProviderName { get; set; }

        bool IsIntel { get; }
    }
}
