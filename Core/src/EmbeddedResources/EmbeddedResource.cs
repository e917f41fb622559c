/*
 * Names an embedded resource through a private constructor, so the static Driver property holds
 * the only instance, with a fixed resource name.
 */
using System.CodeDom.Compiler;
using Interfaces.Core.EmbeddedResource;


namespace Core.EmbeddedResources
{
    public class EmbeddedResource : IEmbeddedResource
    {
        public static IEmbeddedResource Driver { get; } = new EmbeddedResource("SetupTSE.Driver.zip");
        
        private EmbeddedResource(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
