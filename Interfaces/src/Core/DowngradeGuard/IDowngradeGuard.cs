using System.Threading.Tasks;

namespace Interfaces.Core.DowngradeGuard
{
    /// <summary>
    /// Install records this setup's version, and IsAllowed compares an installed version with it.
    /// </summary>
    public interface IDowngradeGuard
    {
        void Install();

        Task InstallAsync();

        bool IsAllowed(System.Version installedVersion);

        Task<bool> IsAllowedAsync(System.Version installedVersion);
    }
}
