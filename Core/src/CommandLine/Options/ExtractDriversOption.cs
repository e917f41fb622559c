/*
 * Command line option that switches the setup into extracting drivers and takes exactly one
 * parameter, the destination folder. The parser calls Validate before SetConfig, so a path that
 * the file system's GetFullPath rejects never reaches the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.SystemApi;

namespace Core.CommandLine.Options
{
    public class ExtractDriversOption : CommandLineOption
    {
        private readonly IFileSystem _fileSystem;

        public ExtractDriversOption(IFileSystem fileSystem)
            : base("extractDrivers", null, "Copies the driver files into the given folder instead of installing them.", "destinationFolder")
        {
            _fileSystem = fileSystem;
        }

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.SetupMode = SetupMode.ExtractDrivers;
            // The parser calls this only after checking that the single declared parameter follows
            // the option, so First finds it.
            config.ExtractDriversRootPath = parameters.First();
        }

        /// <summary>
        /// The folder need not exist yet, but it must be a path the file system accepts.
        /// </summary>
        public override void Validate(IEnumerable<string> parameters)
        {
            var path = parameters.FirstOrDefault();
            try
            {
                // The resolved path is thrown away, and only an exception counts; the tests expect
                // an empty string to end here as CommandLineParser_InvalidPath.
                _fileSystem.Path.GetFullPath(path);
            }
            catch (Exception e)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, $"Invalid path: {path}", e);
            }
        }
    }
}
