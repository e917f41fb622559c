/*
 * Parameterless option, named silent or s, that turns on silent mode; Config.Validate then fails
 * unless acceptEULA is also given.
 */
using System.Collections.Generic;
using Interfaces.Core.Config;

namespace Core.CommandLine.Options
{
    public class SilentOption : CommandLineOption
    {
        public SilentOption() : base("silent", "s", "Runs the setup without any window. Requires -acceptEULA.")
        {
        }

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.SilentMode = true;
        }
    }
}
