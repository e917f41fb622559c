/*
 * Loads INF documents from a driver repository and exposes TseInfDocument.
 */
using Interfaces.Core.Driver;

namespace Interfaces.Core.Inf
{
    public interface IInfRepository
    {
        IInfDocument TseInfDocument { get; }

        void Load(IDriverRepository driverBundles);
    }
}
