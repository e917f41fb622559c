/*
 * Validation rule that fails an extract-drivers configuration with a null or empty destination
 * folder; Config.Validate collects its CommandLineParser_MissingArgument exception together with
 * those of the other failed rules.
 */
using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;

namespace Core.Config
{
    public class ExtractDriversRequiresPathRule : IConfigValidationRule
    {
        public void Validate(IConfig config)
        {
            if (config.SetupMode == SetupMode.ExtractDrivers && string.IsNullOrEmpty(config.ExtractDriversRootPath))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_MissingArgument, "Extracting drivers requires a destination folder");
            }
        }
    }
}
