/*
 * Runs the installer's startup path and returns an integer result code. RunApp opens an Autofac
 * scope, uses its IFileSystem to set up a file log under the user profile, and parses and
 * validates the command line into a Config. It then either prints help, or shows a splash screen
 * unless the run is silent and returns App.Run's result. Command-line failures return
 * INVALID_COMMAND_LINE early. On every path, thrown exceptions included, the finally block shuts
 * NLog down and disposes the scope.
 */
using Autofac;
using Core;
using Core.CommandLine;
using Core.CommandLine.Options;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.SystemApi;
using NLog;
using NLog.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using IConfig = Interfaces.Core.Config.IConfig;
using ILogger = NLog.ILogger;
using LogManager = NLog.LogManager;

namespace SetupTSE
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets an instance be called by reference from another
    /// application domain.
    /// </summary>
    internal class AppProxy : MarshalByRefObject
    {
        private IFileSystem _fileSystem;
        private ILogger _logger;

        private readonly string UserFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        private const string DirectoryPath = @"Intel\Logs";
        private const string LogPathKey = "LogPath";
        private const string LogFileName = "SetupTSE.log";

        /// <summary>
        /// Sends every logger to one file target. The folder is stored as the LogPath variable, and
        /// both the file name and the archive name refer to it through ${var:LogPath}. Past 10 MB
        /// the log is moved to SetupTSE_archive.log, and only one archive is kept.
        /// </summary>
        private static ISetupBuilder SetupLogger(string logPath)
        {
            return LogManager.Setup().LoadConfiguration(builder =>
            {
                builder.Configuration.Variables[LogPathKey] = logPath;

                var onFileTarget = builder.ForTarget().WriteTo(new NLog.Targets.FileTarget()
                {
                    FileName = $"${{var:{LogPathKey}}}\\{LogFileName}",
                    Layout = "| ${level:uppercase=true} |${date}|${message}|${exception:format=tostring}",
                    ArchiveAboveSize = 10 * 1024 * 1024, // 10 MB
                    MaxArchiveFiles = 1,
                    ArchiveFileName = $"${{var:{LogPathKey}}}\\SetupTSE_archive.log"
                });

                builder.ForLogger("*").WriteTo(onFileTarget);
            });
        }

        internal int RunApp(string[] args)
        {
            ILifetimeScope container = null;

            try
            {
                // Registration comes first because the file system used for the log path is
                // resolved from this scope. If it throws, container stays null and the finally
                // block skips disposal.
                container = AutofacConfiguration.RegisterAndBeginLifetimeScope();

                _fileSystem = container.Resolve<IFileSystem>();
                // Runs before the logger is configured, so it acts on the log file before NLog
                // opens it; the path is <profile>\Intel\Logs\SetupTSE.log.
                _fileSystem.DeleteIfSymlink(_fileSystem.Path.Combine(UserFolderPath, DirectoryPath, LogFileName));

                _logger = SetupLogger(_fileSystem.Path.Combine(UserFolderPath, DirectoryPath))
                    .GetCurrentClassLogger();

                _logger.Info("Start");
                _logger.Info($"Command: {string.Join(" ", Environment.GetCommandLineArgs())}");
                _logger.Info($"InstallerVersion: {PackageVersions.InstallerVersion} KitVersion: {PackageVersions.KitVersion}");

                var config = new Core.Config.Config();

                CommandLineParser commandLine;
                try
                {
                    commandLine = new CommandLineParser(_logger, _fileSystem);
                    // Parse fills config from args and Validate checks the combined result.
                    // Failures from either reach the catch blocks below, which return, so
                    // commandLine is assigned on the path that continues.
                    commandLine.Parse(args, config);
                    config.Validate();
                }
                catch (CommandLineParserException ex)
                {
                    _logger.Error(ex);
                    LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                    return (int)WindowsError.INVALID_COMMAND_LINE;
                }
                catch (AggregateException ex)
                {
                    // Only a wrapped missing-EULA error gets a console message. Every
                    // AggregateException is logged and ends with INVALID_COMMAND_LINE.
                    var exceptions = ex.InnerExceptions.OfType<CommandLineParserException>();
                    if (exceptions.Any((c) => c.InternalErrorCode == InternalErrorCode.Setup_Eula_Not_Accepted))
                    {
                        ConsoleManager.AttachConsole();
                        System.Console.WriteLine(
                            "The silent mode installation (/s) requires confirmation of End User License Agreement by " +
                            "providing mandatory command line option /acceptEULA.");
                        System.Console.WriteLine(
                            "Please read the EULA in the GUI installer before accepting it on the command line.");
                        ConsoleManager.DetachConsole();
                    }

                    _logger.Error(ex);
                    LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                    return (int)WindowsError.INVALID_COMMAND_LINE;
                }

                // Help mode returns SUCCESS straight after printing, so no splash screen or App is
                // created.
                if (config.SetupMode == SetupMode.Help)
                {
                    PrintHelpToConsole(commandLine.AvailableOptions);
                    _logger.Info("Help printed to console.");
                    LogExitMessage(WindowsError.SUCCESS);
                    return (int)WindowsError.SUCCESS;
                }

                if (!config.SilentMode)
                {
                    var splashScreen = container.Resolve<SplashScreen>();
                    splashScreen.Show();
                }

                var app = new App(config, container);
                app.InitializeComponent();

                return app.Run();
            }
            finally
            {
                // Flushes and closes NLog targets before the scope is disposed, even when the
                // logger was never configured.
                LogManager.Shutdown();

                container?.Dispose();
            }
        }

        /// <summary>
        /// Writes the code as its enum name followed by its numeric value in parentheses; _logger
        /// must already be set.
        /// </summary>
        private void LogExitMessage(WindowsError windowsError)
        {
            _logger.Info($"Exit with error code: {windowsError}({windowsError:D})");
        }

        /// <summary>
        /// Writes each public option as "[ -FullName | -ShortName ] &lt;param&gt;...", leaving out
        /// the short-name part when ShortName is null, then its description and a blank line. For
        /// FullName x, ShortName y and parameters a and b, this gives "[ -x | -y ] &lt;a&gt;
        /// &lt;b&gt;". ParamsNames is read only when ParamsNumber is positive.
        /// </summary>
        private static void PrintHelpToConsole(IEnumerable<ICommandLineOption> availableOptions)
        {
            ConsoleManager.AttachConsole();

            Console.WriteLine();
            Console.WriteLine($"Intel® Total Storage Encryption Installer [Version: {PackageVersions.KitVersion}]");
            Console.WriteLine("©Intel® Corporation. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Help for Setup Command-Line Options:");
            Console.WriteLine("NOTE: Setup flags are NOT case sensitive (i.e. 'a' or 'A' has the same flag value)");
            Console.WriteLine();

            foreach (var option in availableOptions.Where((o) => o.Public))
            {
                Console.Write(@"[ -" + option.FullName);

                var parms = string.Empty;
                if (option.ParamsNumber > 0)
                {
                    parms = string.Join(" ", option.ParamsNames.Select((n) => $"<{n}>"));
                }

                if (option.ShortName != null)
                {
                    Console.WriteLine(@" | -" + option.ShortName + " ] " + parms);
                }
                else
                {
                    Console.WriteLine(@" ] " + parms);
                }

                Console.WriteLine(option.Description);
                Console.WriteLine();
            }

            ConsoleManager.DetachConsole();
        }
    }
}
