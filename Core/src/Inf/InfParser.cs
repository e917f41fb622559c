/*
 * Reads a driver INF file and turns it into an InfDocument. Parse first splits the text into
 * sections. It then follows the first Manufacturer line to find the models section and the target
 * OS, and reads the Version section for the DriverVer date and version, Class, the optional
 * ExtensionId and CatalogFile. The catalog path and the SourceDisksFiles.amd64 entries are joined
 * to the INF's directory. A missing required section or entry raises InfParserException with a
 * specific InternalErrorCode instead of leaving a value empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Tools;
using IOPath = System.IO.Path;

namespace Core.Inf
{
    public class InfParser : IInfParser
    {
        private const string DateFormat = "MM/dd/yyyy";
        /// <summary>
        /// Captures the text after the first comma of a models line, up to whitespace or the next
        /// comma; for example, "%Dev% = DevInstall, PCI\VEN_1234" gives "PCI\VEN_1234".
        /// </summary>
        private const string DeviceIdPattern = "\\S*\\s*=\\s*[^,]*,\\s*([^\\s,]*)";
        /// <summary>
        /// Group 1 is the date text and group 2 is the dotted version. The version needs at least
        /// one dot, and each component may have several digits.
        /// </summary>
        private const string DriverVerRegexPattern = "\\s*DriverVer\\s*=\\s*(\\S+),((?:\\d+\\.)+\\d+)";
        private const string DriverVersionEntryName = "DriverVer";
        private const string ManufacturerSectionName = "Manufacturer";
        /// <summary>
        /// The greedy ".*=" stops at the last '=' of the line, and the group takes the next run
        /// without spaces or commas, so "Vendor = Models, NTamd64" gives "Models".
        /// </summary>
        private const string ModelsSectionNameRegexPattern = ".*=\\s*([^\\s,]+)\\s*";
        /// <summary>
        /// Header lines such as "[Version]" may have trailing whitespace; a header with spaces
        /// inside or a trailing comment does not match and is kept as an ordinary line.
        /// </summary>
        private const string SectionRegexPattern = "^\\[(\\S*)\\]\\s*$";
        private const string VersionSectionName = "Version";
        /// <summary>
        /// Driver file paths are read only from the amd64 file list.
        /// </summary>
        private const string SourceDiskFilesSectionName = "SourceDisksFiles.amd64";
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Builds the target OS object from the decoration text that follows the models name, for
        /// example "NTamd64".
        /// </summary>
        private readonly Func<string, IInfTargetOsVersion> _targetOsVersionFactory;

        public InfParser(IFileSystem fileSystem, Func<string,IInfTargetOsVersion> targetOsVersionFactory)
        {
            _fileSystem = fileSystem;
            _targetOsVersionFactory = targetOsVersionFactory;
        }

        /// <summary>
        /// Reads the file through the injected file system and wraps any read failure as
        /// InfParser_ReadingFileFailed, keeping the original as the inner exception.
        /// </summary>
        public IInfDocument Parse(string filePath)
        {
            string fileText;
            try
            {
                fileText = _fileSystem.File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                throw new InfParserException(InternalErrorCode.InfParser_ReadingFileFailed, "Reading the " + filePath + " file failed.", e);
            }

            return Parse(fileText, filePath);
        }

        public IInfDocument Parse(string text, string filePath)
        {
            // Text that is only whitespace is rejected as well as null.
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new InfParserException(InternalErrorCode.InfParser_TextToParseNullOrEmpty, "Text to parse is null or empty", new ArgumentNullException(nameof(text)));
            }

            if (filePath.IsNull())
            {
                throw new InfParserException(InternalErrorCode.InfParser_ArgumentIsNull, "Provided inf file path is null.");
            }


            var infSections = ParseInfSections(text);

            // Only the first Manufacturer line is used. GetSection throws when there is no
            // Manufacturer section, and an empty one gives null, which ParseModelsSectionName then
            // rejects.
            var manufacturerSectionLine = GetSection(infSections, ManufacturerSectionName)?.FirstOrDefault();

            var modelsSectionName = ParseModelsSectionName(manufacturerSectionLine);

            // Runs after ParseModelsSectionName has already thrown for a null or empty line, so
            // the Split in ParseTargetVersion always gets text.
            var targetOsVersion = ParseTargetVersion(manufacturerSectionLine);

            var modelsSectionLines = GetSection(infSections, modelsSectionName);

            var versionSectionLines = GetSection(infSections, VersionSectionName);

            var infPath = _fileSystem.Path.GetDirectoryName(filePath);

            IEnumerable<string> driversPaths = Enumerable.Empty<string>();
            IEnumerable<string> sourceDiskFilesLines = Enumerable.Empty<string>();
            // The SourceDisksFiles.amd64 section is optional; without it the document gets no
            // driver file paths.
            if (TryGetSection(infSections, SourceDiskFilesSectionName, out sourceDiskFilesLines))
            {
                driversPaths = ParseDriverFiles(sourceDiskFilesLines, infPath);
            }

            // Takes the first Version line that contains "DriverVer" as a case-sensitive
            // substring; if there is none, version and date parsing throw
            // InfParser_DriverVersionLineNullOrEmpty.
            var driverVerLine = versionSectionLines.FirstOrDefault(l => l.Contains(DriverVersionEntryName));

            var doc = new InfDocument(_fileSystem.Path.GetFileName(filePath));
            // Arguments are evaluated left to right, so a missing DriverVer line is reported by
            // ParseDriverVersion before the class or catalog checks run.
            doc.InitDocument(
                //DeviceIds info (concrete hardware ids)
                ParseDeviceIdsList(modelsSectionLines),
                //Driver package version
                ParseDriverVersion(driverVerLine),
                //Driver package date
                ParseDriverDate(driverVerLine),
                //Class < bios, extension >
                ParseClassName(versionSectionLines),
                ParseExtensionId(versionSectionLines),
                filePath,
                driversPaths,
                ParseCatFileName(versionSectionLines, infPath),
                targetOsVersion);
            return doc;
        }

        /// <summary>
        /// Like TryGetSection, but throws InfParser_SectionNotFound when the section is absent.
        /// </summary>
        private IEnumerable<string> GetSection(IDictionary<string, IEnumerable<string>> infSections, string sectionName)
        {
            IEnumerable<string> sectionLines;
            if (!TryGetSection(infSections, sectionName, out sectionLines))
            {
                throw new InfParserException(InternalErrorCode.InfParser_SectionNotFound, "Section " + sectionName + " not found");
            }

            return sectionLines;
        }

        /// <summary>
        /// Finds a section by its exact name or by a "name." prefix, both ignoring case, so
        /// "Version" also finds "[Version.NT]"; when several sections qualify, the first one
        /// enumerated wins.
        /// </summary>
        private bool TryGetSection(IDictionary<string, IEnumerable<string>> infSections, string sectionName, out IEnumerable<string> sectionLines)
        {
            sectionLines = null;

            if (string.IsNullOrEmpty(sectionName))
            {
                throw new InfParserException(InternalErrorCode.InfParser_SectionNameNullOrEmpty, "Section name is null or empty", new ArgumentNullException(nameof(sectionName)));
            }

            var section = infSections.FirstOrDefault(p => p.Key.Equals(sectionName, StringComparison.CurrentCultureIgnoreCase)
                                              || p.Key.StartsWith(sectionName + ".", StringComparison.InvariantCultureIgnoreCase));

            // The default KeyValuePair has a null Key, which is how "not found" is detected here.
            // The "" key of a text without headers is never matched, because empty names were
            // rejected above.
            if (section.Key == null)
            {
                return false;
            }

            sectionLines = section.Value;
            return true;
        }

        /// <summary>
        /// Collects the first ID from each models line that fits DeviceIdPattern; lines without a
        /// comma are skipped, and a line such as "A = B," adds an empty string.
        /// </summary>
        private IEnumerable<string> ParseDeviceIdsList(IEnumerable<string> modelsSectionLines)
        {
            var deviceIds = new List<string>();

            foreach (var line in modelsSectionLines)
            {
                var deviceIdMatch = Regex.Match(line, DeviceIdPattern, RegexOptions.Singleline);

                if (deviceIdMatch.Success)
                {
                    var deviceId = deviceIdMatch.Groups[1];
                    deviceIds.Add(deviceId.Value);
                }
            }

            return deviceIds;
        }

        private DateTime ParseDriverDate(string driverVerLine)
        {
            if (string.IsNullOrEmpty(driverVerLine))
            {
                throw new InfParserException(InternalErrorCode.InfParser_DriverVersionLineNullOrEmpty, "Driver version line is null or empty", new ArgumentNullException(nameof(driverVerLine)));
            }

            // Group 1 must be exactly MM/dd/yyyy in the invariant culture: "06/21/2006" parses but
            // "6/21/2006" throws. A space after the comma in the DriverVer line makes the whole
            // pattern fail, which also throws.
            var match = Regex.Match(driverVerLine, DriverVerRegexPattern);
            if (match.Success)
            {
                DateTime date;
                try
                {
                    date = DateTime.ParseExact(match.Groups[1].Value, DateFormat, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new InfParserException(InternalErrorCode.InfParser_DriverVersionDateParseFailed, "Driver version date parse failed!", e);
                }

                return date;
            }
            throw new InfParserException(InternalErrorCode.InfParser_DriverVersionDateParseFailed, "Driver version date parse failed!");
        }

        private Version ParseDriverVersion(string driverVerLine)
        {
            if (string.IsNullOrEmpty(driverVerLine))
            {
                throw new InfParserException(InternalErrorCode.InfParser_DriverVersionLineNullOrEmpty, "Driver version line is null or empty", new ArgumentNullException(nameof(driverVerLine)));
            }

            var match = Regex.Match(driverVerLine, DriverVerRegexPattern);

            if (match.Success)
            {
                Version version;
                try
                {
                    version = Version.Parse(match.Groups[2].Value);
                }
                catch (Exception e)
                {
                    throw new InfParserException(InternalErrorCode.InfParser_DriverVersionParseFailed, "Driver version parse failed!", e);
                }

                return version;
            }

            throw new InfParserException(InternalErrorCode.InfParser_DriverVersionParseFailed, "Driver version parse failed!");
        }

        private string ParseClassName(IEnumerable<string> versionLines)
        {
            // The class value is the first token up to whitespace or ';' on a line that starts
            // with "class =", so "Class = Firmware ; c" gives "Firmware". A "ClassGuid" line does
            // not match because '=' must follow "class" directly.
            var classRegExp = new Regex(@"^\s*class\s*=\s*(?<ClassGroup>[^; \t\n]+)\s*(;.*)?$", RegexOptions.IgnoreCase);
            
            foreach (var line in versionLines)
            {
                var match = classRegExp.Match(line);
                if (match.Success)
                {
                    return match.Groups["ClassGroup"].Value;
                }
            }

            throw new InfParserException(InternalErrorCode.InfParser_DeviceClassEntryNotFound, "Failed to match device class entry in Version section");
        }

        /// <summary>
        /// ExtensionId is optional and its absence returns null; a value that is not in GUID format
        /// makes new Guid throw a FormatException directly.
        /// </summary>
        private Guid? ParseExtensionId(IEnumerable<string> versionLines)
        {
            var extIdReg = new Regex(@"^\s*ExtensionId\s*=\s*(?<ExtIdGroup>[^; \t\n]+)\s*(;.*)?$", RegexOptions.IgnoreCase);

            foreach (var line in versionLines)
            {
                var match = extIdReg.Match(line);
                if (match.Success)
                {
                    return new Guid(match.Groups["ExtIdGroup"].Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Groups non-blank, non-comment lines under the latest [header]. Lines before the first
        /// header are dropped, unless there is no header at all.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> ParseInfSections(string text)
        {
            var dict = new Dictionary<string, IEnumerable<string>>();

            var currentSection = string.Empty;
            var currentSectionLines = new List<string>();
            foreach (var line in text.Split(new[] { "\n", "\r\n" }, StringSplitOptions.None))
            {

                var matchSection = Regex.Match(line, SectionRegexPattern, RegexOptions.IgnoreCase);
                if (matchSection.Success)
                {
                    // The empty name marks text before the first header, which is dropped once a
                    // header appears; the same header written twice with identical case makes
                    // Dictionary.Add throw ArgumentException.
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        dict.Add(currentSection, new List<string>(currentSectionLines));
                    }

                    // The previous lines were copied into their own list above, so clearing here
                    // does not empty the stored section.
                    currentSectionLines.Clear();

                    currentSection = matchSection.Groups[1].Value;
                }
                else if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith(";"))
                {
                    currentSectionLines.Add(line);
                }
            }

            // The last section is stored after the loop; text with no header at all is stored
            // under the empty name.
            dict.Add(currentSection, new List<string>(currentSectionLines));

            return dict;
        }

        /// <summary>
        /// Extracts the models section name from a manufacturer line; null or empty input throws
        /// InfParser_ManufacturerSectionLineNullOrEmpty.
        /// </summary>
        private string ParseModelsSectionName(string manufacturerSectionLine)
        {
            if (string.IsNullOrEmpty(manufacturerSectionLine))
            {
                throw new InfParserException(InternalErrorCode.InfParser_ManufacturerSectionLineNullOrEmpty, "Manufacturer section line is null or empty", new ArgumentNullException(nameof(manufacturerSectionLine)));
            }

            var modelSectionNameMatch = Regex.Match(manufacturerSectionLine,
                ModelsSectionNameRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            var sectionName = string.Empty;
            if (modelSectionNameMatch.Success)
            {
                // An unmatched line yields an empty name, which then makes TryGetSection throw
                // InfParser_SectionNameNullOrEmpty.
                sectionName = $"{modelSectionNameMatch.Groups[1]}";
            }

            return sectionName;

        }

        /// <summary>
        /// Splits "Vendor = Models, NTamd64.10.0" on ',' and '=' into "Vendor ", " Models" and "
        /// NTamd64.10.0", then passes the trimmed third part to the factory; any later decorations
        /// are ignored.
        /// </summary>
        private IInfTargetOsVersion ParseTargetVersion(string manufacturerSectionLine)
        {
            var split = manufacturerSectionLine.Split(new[] {',', '='}, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length > 2)
            {
                return _targetOsVersionFactory(split[2].Trim());
            }
            // this is fallback
            // even though ntamd64...doesnt mean that target os version must be absent
            // in case  when target os is not specified, fallback to general 'nt'  should be used...
            return _targetOsVersionFactory("nt");
        }

        /// <summary>
        /// Turns each "file = diskId" line into a path under the INF directory, for example
        /// "drv.sys = 1,," becomes infDir joined with "drv.sys"; lines without '=' are skipped.
        /// </summary>
        private IEnumerable<string> ParseDriverFiles(IEnumerable<string> sourceDiskFilesLines, string infDir)
        {
            var driverFilesPaths = new List<string>();

            if (sourceDiskFilesLines == null)
            {
                return driverFilesPaths;
            }
            var fileNamePattern = new Regex(@"^\s*(?<fileName>\S+)\s*=\s*(?<diskId>[^\s,]+)");
            
            foreach (var line in sourceDiskFilesLines)
            {
                var match = fileNamePattern.Match(line);
                if(match.Success)
                {
                    driverFilesPaths.Add(IOPath.Combine(infDir, match.Groups["fileName"].Value));
                }
            }
            return driverFilesPaths;
        }

        /// <summary>
        /// The first line that contains "CatalogFile =" wins (case-sensitive and unanchored), and
        /// its value up to whitespace is joined to the INF directory. A decorated key such as
        /// "CatalogFile.NTamd64" does not match.
        /// </summary>
        private string ParseCatFileName(IEnumerable<string> versionLines, string infDir)
        {
            var catalogFilePattern = new Regex(@"\s*CatalogFile\s*=\s*(?<catFileName>\S+)\s*");
            
            foreach (var line in versionLines)
            {
                var catfileMatch = catalogFilePattern.Match(line);
                if (catfileMatch.Success)
                {
                    var fileName = catfileMatch.Groups["catFileName"].Value;
                    return IOPath.Combine(infDir, fileName);
                }
            }
            throw new InfParserException(InternalErrorCode.InfParser_CatalogFileEntryNotFound, "Could not parse catalog file entry.");
        }
    }
}
