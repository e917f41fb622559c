/*
 * Loads license text asynchronously and exposes it through LicenseContent.
 */
using System.Threading.Tasks;

namespace Interfaces
{
    public interface ILicenseLoader
    {
        Task LoadLicenseAsync();

        string LicenseContent { get; }
    }
}
