/*
 * Picks the embedded HTML license that matches the current UI language and stores its text.
 * LoadLicenseAsync must finish before LicenseContent holds anything. It derives a language tag
 * from the culture settings and from the tags found in resource names, builds the manifest name
 * from that tag, and extracts that resource through the injected extractor.
 */
using Interfaces;
using Interfaces.Core.EmbeddedResource;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Tools
{
    public class LicenseLoader : ILicenseLoader
    {
        private const string _prefix = "SetupTSE.License";
        private const string _postfix = "html";
        readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;

        public LicenseLoader(IEmbeddedResourceExtractor embeddedResourceExtractor)
        {
            _embeddedResourceExtractor = embeddedResourceExtractor;
        }

        public string LicenseContent { get; private set; }

        public async Task LoadLicenseAsync()
        {
            LicenseContent = await GetLocalizedLicenseAsync();
        }

        private IEnumerable<string> GetSupportedPrefixes()
        {
            var result = new List<string>();
            var targetResources = _embeddedResourceExtractor.GetEnumerableResources();

            foreach (var resource in targetResources)
            {
                if (resource.StartsWith(_prefix))
                {
                    // Names are expected as SetupTSE.License.<tag>.html, so the third
                    // dot-separated piece is the tag. For example, SetupTSE.License.de.html gives
                    // "de", and the untagged SetupTSE.License.html gives "html".
                    var nameParts = resource.Split('.');
                    result.Add(nameParts[2]);
                }
            }
            return result;
        }

        private async Task<string> GetLocalizedLicenseAsync()
        {
            var languageTag = GetLicenseTagForCurrentUILanguage();
            var license = GetManifestLicenseName(languageTag);
            return await _embeddedResourceExtractor.ExtractToString(license);
        }

        private string GetLicenseTagForCurrentUILanguage()
        {
            var result = string.Empty;
            var availablePrefixes = GetSupportedPrefixes();
            var twoLetterISOLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // RegionInfo.CurrentRegion follows the current culture rather than the UI culture, so
            // the combined tag can mix the two settings.
            var twoLetterISORegionName = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            var languageTagWithRegion = twoLetterISOLanguageName + "-" + twoLetterISORegionName;
            // For Chinese, the parent culture's IETF tag is used without checking that a matching
            // resource exists.
            if (twoLetterISOLanguageName == "zh")
            {
                result = CultureInfo.CurrentUICulture.Parent.IetfLanguageTag;
            }
            else if (availablePrefixes.Contains(languageTagWithRegion))
            {
                result = languageTagWithRegion;
            }
            else if (availablePrefixes.Contains(twoLetterISOLanguageName))
            {
                result = twoLetterISOLanguageName;
            }
            else if (twoLetterISOLanguageName == "no" || twoLetterISOLanguageName == "nb" || twoLetterISOLanguageName == "nn")
            {
                result = "no";
            }

            return result;
        }

        private string GetManifestLicenseName(string tag)
        {
            // An empty tag means no language matched, so the untagged default license is used.
            if (string.IsNullOrEmpty(tag))
            {
                return "SetupTSE.License.html";
            }
            return "SetupTSE.License." + tag + ".html";
        }
    }
}
