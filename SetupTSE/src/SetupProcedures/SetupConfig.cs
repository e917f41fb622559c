/*
 * Mutable settings for a setup run; base driver installation is scheduled unless set otherwise.
 */
using Interfaces;
using Interfaces.Core;

namespace SetupTSE.SetupProcedures
{
    public class SetupConfig : ISetupConfig
    {
        public SetupMode ConfiguredMode { get; set; }

        public string ExtractDriversRootPath { get; set; }

        public bool IsBaseDriverInstallationScheduled { get; set; } = true;
    }
}
