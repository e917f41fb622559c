/*
 * Asynchronously decides whether a parsed INF document can be installed.
 */
using System.Threading.Tasks;

namespace Interfaces.Core.Inf
{
    public interface IInfChecker
    {
        Task<bool> CanBeInstalledAsync(IInfDocument document);
    }
}
