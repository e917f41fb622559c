/*
 * Describes one embedded driver package: its name, the zip file name it is written out as, and the
 * folder it was unzipped to, which stays empty until extraction sets Path.
 */
using Core.EmbeddedResources;
using Core.SystemApi;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.Inf;

using Tools;
using Interfaces.Core.Driver;
using Interfaces.Core.SystemApi;

namespace Core.Driver
{
    public class DriverBundle : IDriverBundle
    {
        public DriverBundle(string name, string zipName, IEmbeddedResource embeddedResource)
        {
            Name = name;
            ZipFileName = zipName;
            EmbeddedResource = embeddedResource;
            Path = string.Empty;

            // Validation runs after assignment, so a null or empty name or zip name, or a null
            // resource, throws from the constructor.
            Name.ThrowOnNullOrEmpty(nameof(Name));
            ZipFileName.ThrowOnNullOrEmpty(nameof(ZipFileName));
            EmbeddedResource.ThrowOnNull(nameof(EmbeddedResource));
        }

        public IEmbeddedResource EmbeddedResource { get; }

        public string Name { get; set; }

        public string ZipFileName { get; set; }

        public string Path { get; set; }

        public bool IsExtracted
        {
            get { return string.IsNullOrEmpty(Path) == false; }
        }
    }
}
