/*
 * Setup settings: configured mode, extraction root, and whether base driver installation is
 * scheduled.
 */
using Interfaces.Core;

namespace Interfaces
{
    public interface ISetupConfig
    {
        SetupMode ConfiguredMode { get; set; }

        bool IsBaseDriverInstallationScheduled { get; set; }

        string ExtractDriversRootPath { get; set; }
    }
}
