/*
 * Loads driver bundles and extracts one bundle, both against an ISecureDirectory, in synchronous
 * and asynchronous forms; Driver exposes one IDriverBundle.
 */
using System.Threading.Tasks;

namespace Interfaces.Core.Driver
{
    public interface IDriverRepository
    {
        IDriverBundle Driver { get; }

        void LoadBundles(ISecureDirectory secureDirectory);

        Task LoadBundlesAsync(ISecureDirectory secureDirectory);

        Task ExtractDriverPackageAsync(IDriverBundle driverPackage, ISecureDirectory secureDir);

        void ExtractDriverPackage(IDriverBundle driverPackage, ISecureDirectory secureDir);
    }
}
