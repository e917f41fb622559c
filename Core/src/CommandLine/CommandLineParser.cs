/*
 * Turns the command line into settings. Every argument that starts with "/" or "-" names an
 * option by its full or short name, in any case; the option takes the number of following
 * arguments it declares, checks them and writes them into the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CommandLine.Options;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.SystemApi;
using NLog;
using Tools;

namespace Core.CommandLine
{
    public class CommandLineParser
    {
        private readonly ILogger _logger;

        public CommandLineParser(ILogger logger, IFileSystem fileSystem)
        {
            logger.ThrowOnNull(nameof(logger));
            fileSystem.ThrowOnNull(nameof(fileSystem));
            _logger = logger;

            AvailableOptions = new ICommandLineOption[]
            {
                new HelpOption(),
                new SilentOption(),
                new AcceptEulaOption(),
                new ExtractDriversOption(fileSystem)
            };
        }

        /// <summary>
        /// Every option the command line accepts; the public ones are listed by the help.
        /// </summary>
        public IEnumerable<ICommandLineOption> AvailableOptions { get; }

        /// <summary>
        /// Example: "/extractDrivers C:\out -S" sets the extract-drivers mode with C:\out as its
        /// root path, then the silent mode.
        /// </summary>
        public void Parse(string[] args, IConfig config)
        {
            args.ThrowOnNull(nameof(args));
            config.ThrowOnNull(nameof(config));

            for (int i = 0; i < args.Length; i++)
            {
                var option = FindOption(args[i]);
                if (option.IsNull())
                {
                    throw new CommandLineParserException(InternalErrorCode.CommandLineParser_ValidationFailed,
                        $"Unknown command line option: {args[i]}");
                }

                if (i + option.ParamsNumber >= args.Length)
                {
                    throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters,
                        $"Option {option.FullName} expects {option.ParamsNumber} parameter(s)");
                }

                var parameters = args.Skip(i + 1).Take(option.ParamsNumber).ToList();
                option.Validate(parameters);
                option.SetConfig(config, parameters);
                _logger.Info($"Command line option {option.FullName} applied");

                i += option.ParamsNumber;
            }
        }

        private ICommandLineOption FindOption(string arg)
        {
            if (string.IsNullOrEmpty(arg) || (arg[0] != '/' && arg[0] != '-'))
            {
                return null;
            }

            var name = arg.Substring(1);
            return AvailableOptions.FirstOrDefault(o =>
                string.Equals(o.FullName, name, StringComparison.OrdinalIgnoreCase)
                || (o.ShortName.IsNotNull() && string.Equals(o.ShortName, name, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
