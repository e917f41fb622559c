/*
 * Reads embedded resources: writes one to a file path, reads one by name into a string, or lists
 * resource names; ExtractToString is awaitable despite lacking an Async suffix.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.EmbeddedResource
{
    public interface IEmbeddedResourceExtractor
    {
        void ExtractToFile(IEmbeddedResource resource, string filePath);

        Task ExtractToFileAsync(IEmbeddedResource resource, string filePath);

        Task<string> ExtractToString(string resourceName);

        IEnumerable<string> GetEnumerableResources();
    }
}
