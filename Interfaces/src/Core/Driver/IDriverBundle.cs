/*
 * A driver package backed by an embedded resource, with its name, zip file name, path and
 * extracted state.
 */
using Interfaces.Core.EmbeddedResource;

namespace Interfaces.Core.Driver
{
    public interface IDriverBundle
    {
        IEmbeddedResource EmbeddedResource { get; }

        string Name { get; set; }

        string ZipFileName { get; set; }

        string Path { get; set; }

        bool IsExtracted { get; }
    }
}
