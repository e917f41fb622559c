/*
 * Installs the driver described by a parsed INF document and reports success as a bool.
 */
using System.Threading.Tasks;
using Interfaces.Core.Inf;

namespace Interfaces.Core.Driver
{
    public interface IDriverInstaller
    {
        Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice);
    }
}
