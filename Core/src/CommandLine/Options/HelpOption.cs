/*
 * Parameterless option, named help or ?, that sets the setup mode to Help; a later mode option on
 * the same command line overrides it.
 */
using System.Collections.Generic;
using Interfaces.Core;
using Interfaces.Core.Config;

namespace Core.CommandLine.Options
{
    public class HelpOption : CommandLineOption
    {
        public HelpOption() : base("help", "?", "Prints this help and exits.")
        {
        }

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.SetupMode = SetupMode.Help;
        }
    }
}
