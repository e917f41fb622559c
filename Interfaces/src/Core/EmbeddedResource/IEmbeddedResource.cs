/*
 * Identifies an embedded resource by its Name, its only member.
 */
namespace Interfaces.Core.EmbeddedResource
{
    public interface IEmbeddedResource
    {
        string Name { get; }
    }
}
