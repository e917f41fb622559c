/*
 * Setup settings: extraction root, log path, mode, and switches for silent run, EULA acceptance
 * and report file, checked by Validate.
 */
using Interfaces.Core.SystemApi;

namespace Interfaces.Core.Config
{
    public interface IConfig
    {
        void Validate();

        string ExtractDriversRootPath { get; set; }

        string LogFilePath { get; set; }

        SetupMode SetupMode { get; set; }

        bool SilentMode { get; set; }

        bool EulaAccepted { get; set; }

        bool ReportFileSwitch { get; set; }
    }
}
