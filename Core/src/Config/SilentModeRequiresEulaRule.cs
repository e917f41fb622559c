using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;

namespace Core.Config
{
    /// <summary>
    /// A silent run installs without showing the licence, so it needs the EULA accepted up front.
    /// </summary>
    public class SilentModeRequiresEulaRule : IConfigValidationRule
    {
        public void Validate(IConfig config)
        {
            if (config.SilentMode && !config.EulaAccepted)
            {
                throw new CommandLineParserException(InternalErrorCode.Setup_Eula_Not_Accepted, "Silent mode requires the EULA to be accepted");
            }
        }
    }
}
