/*
 * DetectPlatformConfigurationAsync determines platform support and the kind of version change,
 * which are then read through the two properties.
 */
using System.Threading.Tasks;
using Interfaces.SetupProcedures;

namespace Interfaces.Core.Platform
{
    public interface IPlatformConfiguration
    {
        bool IsPlatformSupported { get; }

        VersionChange VersionChange { get; }

        Task DetectPlatformConfigurationAsync();
    }
}
