/*
 * xUnit tests that run the real CommandLineParser with a real file system on fresh Config objects,
 * then check modes, flags, the path, the option list and error codes. Parse errors throw
 * CommandLineParserException directly, while rule failures arrive wrapped in the
 * AggregateException that Config.Validate throws.
 */
using System;
using System.Linq;
using Core.CommandLine;
using Core.SystemApi;
using Interfaces.Core;
using NLog;
using Xunit;
using Config = Core.Config.Config;

namespace SetupTSE.Tests
{
    /// <summary>
    /// The command line as AppProxy reads it: Parse into a new Config, then Validate.
    /// </summary>
    public class CommandLineTests
    {
        private static Config Parse(params string[] args)
        {
            var config = new Config();
            Parser().Parse(args, config);
            return config;
        }

        /// <summary>
        /// Builds a fresh parser, with its own options, on each use, so no test shares option
        /// instances with another.
        /// </summary>
        private static CommandLineParser Parser() => new CommandLineParser(LogManager.GetCurrentClassLogger(), new FileSystem());

        [Fact]
        public void HelpInBothFormsSetsHelpModeAndEveryOptionHasItsHelpLine()
        {
            Assert.Equal(SetupMode.Help, Parse("/help").SetupMode);
            Assert.Equal(SetupMode.Help, Parse("-?").SetupMode);

            var options = Parser().AvailableOptions.Where(o => o.Public).ToList();
            // The expected order is the order of the array in the parser's constructor, so
            // reordering that array breaks this check.
            Assert.Equal(new[] { "help", "silent", "acceptEULA", "extractDrivers" }, options.Select(o => o.FullName));
            Assert.All(options, o => Assert.False(string.IsNullOrWhiteSpace(o.Description)));
            Assert.Equal(new[] { "destinationFolder" }, options.Single(o => o.FullName == "extractDrivers").ParamsNames);
        }

        [Fact]
        public void SilentWithAcceptedEulaParsesInAnyCaseAndValidates()
        {
            // The three pairs differ in prefix, name form and case, which covers the
            // case-insensitive match of both full and short names.
            foreach (var args in new[] { new[] { "/s", "/acceptEULA" }, new[] { "-S", "-ACCEPTEULA" }, new[] { "/silent", "-acceptEula" } })
            {
                var config = Parse(args);
                Assert.True(config.SilentMode);
                Assert.True(config.EulaAccepted);
                // Returning without an exception is the assertion here.
                config.Validate();
            }
        }

        [Fact]
        public void SilentWithoutEulaFailsValidation()
        {
            var config = Parse("/s");

            var error = Assert.Throws<AggregateException>(() => config.Validate());
            var inner = Assert.IsType<CommandLineParserException>(Assert.Single(error.InnerExceptions));
            Assert.Equal(InternalErrorCode.Setup_Eula_Not_Accepted, inner.InternalErrorCode);
        }

        [Fact]
        public void ExtractDriversTakesTheDestinationFolder()
        {
            // Trace: /s at 0 and /acceptEULA at 1 take no parameters; /extractDrivers at 2 needs
            // index 3 < 4, so it takes "out dir" and the loop ends at i = 4. The space survives
            // because the value is a single array element.
            var config = Parse("/s", "/acceptEULA", "/extractDrivers", "out dir");

            Assert.Equal(SetupMode.ExtractDrivers, config.SetupMode);
            Assert.Equal("out dir", config.ExtractDriversRootPath);
            config.Validate();

            // A hand-built Config bypasses the parser and reaches the rule with a null path, which
            // the option itself would never produce.
            var missingPath = new Config { SetupMode = SetupMode.ExtractDrivers };
            var error = Assert.Throws<AggregateException>(() => missingPath.Validate());
            Assert.Equal(InternalErrorCode.CommandLineParser_MissingArgument,
                ((CommandLineParserException)Assert.Single(error.InnerExceptions)).InternalErrorCode);
        }

        [Theory]
        [InlineData(InternalErrorCode.CommandLineParser_ValidationFailed, "/unknown")]
        [InlineData(InternalErrorCode.CommandLineParser_ValidationFailed, "help")]
        [InlineData(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters, "/s", "/extractDrivers")]
        [InlineData(InternalErrorCode.CommandLineParser_InvalidPath, "/extractDrivers", "")]
        public void WrongArgumentsThrowWithTheirCodes(InternalErrorCode expected, params string[] args)
        {
            var error = Assert.Throws<CommandLineParserException>(() => Parse(args));
            Assert.Equal(expected, error.InternalErrorCode);
        }
    }
}
