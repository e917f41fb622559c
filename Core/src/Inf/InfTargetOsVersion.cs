/*
 * Parses an INF target OS decoration such as "NTamd64.10.0" into an architecture and optional
 * numeric version fields. The constructor does all the work: a regex splits the string at dots, a
 * fixed set of architecture names maps to InfTargetOsArch, and each non-empty numeric field is
 * parsed as an int. An unrecognised architecture or a non-numeric field throws InfParserException
 * with InfParser_TargetOsVersionNotRecognized.
 */
using System;
using System.Text.RegularExpressions;
using Interfaces.Core;
using Interfaces.Core.Inf;

namespace Core.Inf
{
    public class InfTargetOsVersion : IInfTargetOsVersion
    {
        /// <summary>
        /// Matches "nt[arch][.major[.minor[.product[.suite[.build]]]]]". For example
        /// "NTamd64.10.0...19041" sets amd64, major 10, minor 0 and build 19041, leaving the empty
        /// fields unset.
        /// </summary>
        private static Regex _osVerRegex = new Regex("nt(?<arch>[^.]+)?(.(?<major>[^.]*)(.(?<minor>[^.]*)(.(?<product>[^.]*)(.(?<suite>[^.]*)(.(?<buildnumber>[^.]*))?)?)?)?)?", RegexOptions.IgnoreCase);

        public InfTargetOsVersion(string sourceString)
        {
            var match = _osVerRegex.Match(sourceString);
            if (!match.Success)
            {
                throw new InfParserException(InternalErrorCode.InfParser_TargetOsVersionNotRecognized,
                    $"Failed to match inf target os version. Input was: {sourceString}");
            }

            // For the plain "nt" fallback the arch group does not take part, so Architecture keeps
            // its default enum value and every version field stays null.
            if (match.Groups["arch"].Success)
            {
                // Names are compared after lowercasing and trimming, so "AMD64" works; any other
                // name, such as "x64", throws.
                switch (match.Groups["arch"].Value.ToLower().Trim())
                {
                    case "x86":
                        Architecture = InfTargetOsArch.x86;
                        break;
                    case "ia64":
                        Architecture = InfTargetOsArch.ia64;
                        break;
                    case "amd64":
                        Architecture = InfTargetOsArch.amd64;
                        break;
                    case "arm":
                        Architecture = InfTargetOsArch.arm;
                        break;
                    case "arm64":
                        Architecture = InfTargetOsArch.arm64;
                        break;
                    default:
                        throw new InfParserException(InternalErrorCode.InfParser_TargetOsVersionNotRecognized,
                            $"Failed to match inf architecture. Input was: {sourceString}");
                }
            }

            // Blank fields are left null, so "NTx86.6" sets only MajorVersion. A non-numeric field
            // such as "NTx86.6a" raises FormatException, which is rethrown below as
            // InfParser_TargetOsVersionNotRecognized; an out-of-range number throws
            // OverflowException, which passes through unwrapped.
            try
            {
                if (match.Groups["major"].Success && match.Groups["major"].Value.Trim().Length > 0)
                    MajorVersion = int.Parse(match.Groups["major"].Value.Trim());

                if (match.Groups["minor"].Success && match.Groups["minor"].Value.Trim().Length > 0)
                    MinorVersion = int.Parse(match.Groups["minor"].Value.Trim());

                if (match.Groups["product"].Success && match.Groups["product"].Value.Trim().Length > 0)
                    ProductType = int.Parse(match.Groups["product"].Value.Trim());

                if (match.Groups["suite"].Success && match.Groups["suite"].Value.Trim().Length > 0)
                    SuiteMask = int.Parse(match.Groups["suite"].Value.Trim());

                if (match.Groups["buildnumber"].Success && match.Groups["buildnumber"].Value.Trim().Length > 0)
                    BuildNumber = int.Parse(match.Groups["buildnumber"].Value.Trim());
            }
            catch (FormatException e)
            {
                throw new InfParserException(InternalErrorCode.InfParser_TargetOsVersionNotRecognized,
                    $"Failed to parse part of target version string. Input was: {sourceString}", e);
            }
        }

        public InfTargetOsArch Architecture { get; private set; }
        /// <summary>
        /// Each version field stays null when it is absent or blank in the source string.
        /// </summary>
        public int? MajorVersion { get; private set; }
        public int? MinorVersion { get; private set; }
        public int? ProductType { get; private set; }
        public int? SuiteMask { get; private set; }
        public int? BuildNumber { get; private set; }
    }
}
