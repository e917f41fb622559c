/*
 * Command line switch with no parameters and no short name that marks the EULA as accepted, which
 * SilentModeRequiresEulaRule demands of every silent run.
 */
using System.Collections.Generic;
using Interfaces.Core.Config;

namespace Core.CommandLine.Options
{
    public class AcceptEulaOption : CommandLineOption
    {
        public AcceptEulaOption() : base("acceptEULA", null, "Confirms that the End User License Agreement was read and accepted; mandatory with -silent.")
        {
        }

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.EulaAccepted = true;
        }
    }
}
