using System;
using System.Collections.Generic;
using System.Linq;
using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;

namespace Core.Config
{
    /// <summary>
    /// The settings read from the command line. Validate checks them against every rule at once.
    /// </summary>
    public class Config : IConfig
    {
        private static readonly IConfigValidationRule[] Rules =
        {
            new SilentModeRequiresEulaRule(),
            new ExtractDriversRequiresPathRule()
        };

        public string ExtractDriversRootPath { get; set; }

        public string LogFilePath { get; set; }

        public SetupMode SetupMode { get; set; }

        public bool SilentMode { get; set; }

        public bool EulaAccepted { get; set; }

        public bool ReportFileSwitch { get; set; }

        /// <summary>
        /// Throws one AggregateException that holds the exception of each failed rule.
        /// </summary>
        public void Validate()
        {
            var errors = new List<CommandLineParserException>();
            foreach (var rule in Rules)
            {
                try
                {
                    rule.Validate(this);
                }
                catch (CommandLineParserException e)
                {
                    errors.Add(e);
                }
            }

            if (errors.Any())
            {
                throw new AggregateException("Command line configuration is invalid", errors);
            }
        }
    }
}
