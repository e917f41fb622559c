using System.Threading.Tasks;

namespace Interfaces.Core.DowngradeGuard
{
    /// <summary>
    /// Install records this setup's version, and IsAllowed compares an installing version with it.
    /// </summary>
    public interface IDowngradeGuard
    {
        void Install();

        Task InstallAsync();

        bool IsAllowed(System.Version installingVersion);

        Task<bool> IsAllowedAsync(System.Version installingVersion);
    }
}
