/*
 * Target OS decoration of an INF: an architecture plus nullable version numbers, product type and
 * suite mask, so any part may be absent.
 */
namespace Interfaces.Core.Inf
{
    public enum InfTargetOsArch
    {
        /// <summary>
        /// The first member, so it is the value 0 and the default for InfTargetOsArch.
        /// </summary>
        any,
        x86,
        ia64,
        amd64,
        arm,
        arm64
    }

    public interface IInfTargetOsVersion
    {
        InfTargetOsArch Architecture { get; }

        int? BuildNumber { get; }

        int? MajorVersion { get; }

        int? MinorVersion { get; }

        int? ProductType { get; }

        int? SuiteMask { get; }
    }
}
