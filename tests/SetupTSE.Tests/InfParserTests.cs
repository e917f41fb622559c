/*
 * Tests the INF parser on a small INF held as a string, which is parsed as if read from
 * /pkg/TSE.inf. One test reads the device IDs, the class, the catalog and driver files, the driver
 * date and the target OS from a decorated models section. A second test checks that multi-digit
 * version parts parse. A theory breaks one entry at a time and expects the matching
 * InfParserException code for each break.
 */
using Core.Inf;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Xunit;

namespace SetupTSE.Tests
{
    public class InfParserTests
    {
        /// <summary>
        /// The [Manufacturer] entry decorates "Models" with NTamd64.10.0...22000, so the device IDs
        /// must come from the section named with that decoration. The "; comment" after the class
        /// must be dropped, because the test expects the class name to be exactly "System".
        /// </summary>
        private const string Inf =
            "[Version]\r\n" +
            "Class=System ; comment\r\n" +
            "CatalogFile=TSE.cat\r\n" +
            "DriverVer=04/15/2024,1.5.1.1047\r\n" +
            "[Manufacturer]\r\n" +
            "%Mfg%=Models,NTamd64.10.0...22000\r\n" +
            "[Models.NTamd64.10.0...22000]\r\n" +
            "%Dev%=Install, PCI\\VEN_8086&DEV_0001\r\n" +
            "%Dev%=Install, PCI\\VEN_8086&DEV_0002\r\n" +
            "[SourceDisksFiles.amd64]\r\n" +
            "tse.sys = 1,,\r\n";

        /// <summary>
        /// The parser uses the real file system and builds the target OS from the decoration
        /// string. File names in the INF are resolved against the directory of the path given here,
        /// so "TSE.cat" becomes "/pkg" combined with "TSE.cat".
        /// </summary>
        private static IInfDocument Parse(string text) => new InfParser(new FileSystem(), s => new InfTargetOsVersion(s)).Parse(text, "/pkg/TSE.inf");

        [Fact]
        public void ParsesTheDecoratedModelsSectionAndTheTargetOs()
        {
            var doc = Parse(Inf);

            Assert.Equal(new[] { "PCI\\VEN_8086&DEV_0001", "PCI\\VEN_8086&DEV_0002" }, doc.DeviceIds);
            Assert.Equal("System", doc.ClassName);
            Assert.Equal(System.IO.Path.Combine("/pkg", "TSE.cat"), doc.CatFile);
            Assert.Equal(new[] { System.IO.Path.Combine("/pkg", "tse.sys") }, doc.DriverFiles);
            // DriverVer gives its date month first: "04/15/2024" becomes 15 April 2024.
            Assert.Equal(new System.DateTime(2024, 4, 15), doc.DriverDate);
            Assert.Equal(InfTargetOsArch.amd64, doc.TargetOsVersion.Architecture);
            Assert.Equal(22000, doc.TargetOsVersion.BuildNumber);
            // The decoration "10.0...22000" leaves the field between the dots empty, so the
            // product type stays null.
            Assert.Null(doc.TargetOsVersion.ProductType);
        }

        [Fact]
        public void ReadsADriverVersionWithMultiDigitComponents()
        {
            Assert.Equal(new System.Version(10, 5, 12, 1047), Parse(Inf.Replace("1.5.1.1047", "10.5.12.1047")).DriverVersion);
        }

        /// <summary>
        /// Each case gives either the whole text to parse, or a substring of Inf and its
        /// replacement, which changes exactly one entry. The first case is whitespace only, so the
        /// empty-text check rejects it.
        /// </summary>
        [Theory]
        [InlineData(" \r\n", null, null, InternalErrorCode.InfParser_TextToParseNullOrEmpty)]
        [InlineData(null, "[Manufacturer]", "[Other]", InternalErrorCode.InfParser_SectionNotFound)]
        [InlineData(null, "DriverVer=04/15/2024,1.5.1.1047", "Provider=x", InternalErrorCode.InfParser_DriverVersionLineNullOrEmpty)]
        [InlineData(null, "04/15/2024", "2024-04-15", InternalErrorCode.InfParser_DriverVersionDateParseFailed)]
        [InlineData(null, ",1.5.1.1047", ",15", InternalErrorCode.InfParser_DriverVersionParseFailed)]
        [InlineData(null, "Class=System", "Klass=System", InternalErrorCode.InfParser_DeviceClassEntryNotFound)]
        [InlineData(null, "CatalogFile=TSE.cat", "Catalog=TSE.cat", InternalErrorCode.InfParser_CatalogFileEntryNotFound)]
        [InlineData(null, "NTamd64.", "NTsparc.", InternalErrorCode.InfParser_TargetOsVersionNotRecognized)]
        public void BrokenInfsThrowTheirCodes(string text, string replaced, string replacement, InternalErrorCode expected)
        {
            // When text is null, the case works on the valid INF with one substring swapped out.
            var error = Assert.Throws<InfParserException>(() => Parse(text ?? Inf.Replace(replaced, replacement)));
            Assert.Equal(expected, error.InternalErrorCode);
        }
    }
}
