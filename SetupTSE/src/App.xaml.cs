/*
 * Drives the installer's start and exit. On startup it loads driver bundles and INF data inside a
 * secure directory and detects the platform. It then either runs setup unattended or opens the
 * wizard window. The outcome reaches the caller as the process exit code, which is kept in
 * _errorCode and applied in OnExit, so every shutdown path sets that code first. Unhandled
 * dispatcher exceptions and caught failures go through HandleException, which logs, hands a code
 * to Program and shuts down, while CloseAction lets view models end the application with a chosen
 * code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Core;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using NLog;
using SetupTSE.Main;
using SetupTSE.SetupProcedures;

namespace SetupTSE
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly IConfig _config;
        private readonly ILicenseLoader _licenseLoader;
        private readonly ILogger _logger;
        private readonly IMainViewModel _mainViewModel;
        private readonly IPlatformConfiguration _platformConfiguration;
        private readonly IRebootPendingApi _rebootPendingApi;
        private readonly IWizardRouter _router;
        /// <summary>
        /// Starts as INSTALL_FAILURE, so any exit that never sets a code, including an unsuccessful
        /// silent run, reports failure.
        /// </summary>
        private WindowsError _errorCode = WindowsError.INSTALL_FAILURE;

        public App(IConfig config, ILifetimeScope scope)
        {
            // Recording the reason before Shutdown lets OnExit turn it into the process exit code.
            CloseAction = exitReason =>
            {
                SetErrorCode(exitReason);
                Current.Shutdown();
            };

            _config = config;
            // Scope is assigned before the router is resolved because WizardRouter's constructor
            // reads it back through Application.Current.
            Scope = scope;
            _logger = scope.Resolve<ILogger>();
            // CloseAction reaches the main view model as a typed parameter, and that same view
            // model instance is then given to the router.
            _mainViewModel = scope.Resolve<IMainViewModel>(new TypedParameter(typeof(Action<WindowsError>), CloseAction));
            _router = scope.Resolve<IWizardRouter>(new TypedParameter(
                typeof(IMainViewModel),
                _mainViewModel));
            _licenseLoader = scope.Resolve<ILicenseLoader>();
            _rebootPendingApi = scope.Resolve<IRebootPendingApi>();
            _platformConfiguration = scope.Resolve<IPlatformConfiguration>();
            Current.DispatcherUnhandledException += OnUnhandledException;
        }

        public Action<WindowsError> CloseAction { get; set; }

        public ILifetimeScope Scope { get; }

        /// <summary>
        /// General path: the exception's HResult is handed to Program, and the exit code is always
        /// INSTALL_FAILURE.
        /// </summary>
        private void HandleException(Exception ex, bool shouldPrompt = false)
        {
            _logger?.Error(ex);
            if (shouldPrompt)
            {
                Program.HandleFatalExceptionWithPrompt(ex.HResult);
            }
            else
            {
                Program.HandleExceptionToConsole(ex.HResult);
            }

            SetErrorAndShutdown(WindowsError.INSTALL_FAILURE);
        }

        /// <summary>
        /// For a SetupException the internal code, not the HResult, is passed on, and the exit code
        /// is mapped from it.
        /// </summary>
        private void HandleException(SetupException ex, bool shouldPrompt = false)
        {
            WindowsError windowsErrorCode = MapInternalToWindowsErrorCode(ex.InternalErrorCode);
            if (shouldPrompt)
            {
                Program.HandleFatalExceptionWithPrompt((int)ex.InternalErrorCode);
            }
            else
            {
                Program.HandleExceptionToConsole((int)ex.InternalErrorCode);
            }

            SetErrorAndShutdown(windowsErrorCode);
        }

        /// <summary>
        /// Example: Setup_ScriptParsingGuidError maps to INVALID_COMMAND_LINE and
        /// Setup_PlatformNotSupported to INSTALL_PLATFORM_UNSUPPORTED. Any other code, such as
        /// Setup_OsNotSupported, maps to INSTALL_FAILURE.
        /// </summary>
        private WindowsError MapInternalToWindowsErrorCode(InternalErrorCode code)
        {
            switch (code)
            {
                case InternalErrorCode.Setup_ScriptParsingError:
                case InternalErrorCode.Setup_ScriptParsingContextError:
                case InternalErrorCode.Setup_ScriptParsingGuidError:
                    return WindowsError.INVALID_COMMAND_LINE;
                case InternalErrorCode.Setup_PlatformNotSupported:
                    return WindowsError.INSTALL_PLATFORM_UNSUPPORTED;
                default:
                    return WindowsError.INSTALL_FAILURE;
            }
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Exception is typed Exception, so the general overload runs even for a
            // SetupException and the exit code becomes INSTALL_FAILURE; a prompt is requested only
            // outside silent mode. Marked handled so the process shuts down through OnExit.
            e.Handled = true;
            HandleException(e.Exception, !_config.SilentMode);
        }

        private async Task OpenWizardAsync()
        {
            // The license is loaded before the window is created, so a failure here reaches
            // TryOpenWizardAsync's handlers and no window is shown.
            await _licenseLoader.LoadLicenseAsync();
            var window = new MainView { DataContext = _mainViewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen };

            // The checks run in order and the first that fails picks the opening step: unsupported
            // platform, then unsupported OS, then a pending reboot (opens on the finish step),
            // otherwise the welcome step.
            if (!_platformConfiguration.IsPlatformSupported)
                _router.MoveToErrorStep(
                    new SetupException(InternalErrorCode.Setup_PlatformNotSupported, "Platform not supported"));
            else if (!Program.IsOsSupported())
                _router.MoveToErrorStep(
                    new SetupException(InternalErrorCode.Setup_OsNotSupported, "OS not supported"));
            else if (_rebootPendingApi.IsRebootPending)
                _router.MoveToStep(_router.FinishViewModel);
            else
                _router.MoveToStep(_router.WelcomeViewModel);

            // The step is chosen before the splash closes and the window appears, so the window
            // opens directly on it.
            Scope.Resolve<SplashScreen>().Close();
            _mainViewModel.IsLoadingPanelOpened = false;
            window.Show();
        }

        private void SetErrorAndShutdown(WindowsError exitErrorCode)
        {
            SetErrorCode(exitErrorCode);
            Shutdown();
        }

        private async Task InitializeInstallerDataAsync(ISecureDirectory secureDir)
        {
            IDriverRepository driverRepository = Scope.Resolve<IDriverRepository>();
            IInfRepository infRepository = Scope.Resolve<IInfRepository>();
            // Load data from selected bundles
            driverRepository.LoadBundles(secureDir);
            // INF data is built from the repository just filled, so these two loads must stay in
            // this order.
            infRepository.Load(driverRepository);

            await _platformConfiguration.DetectPlatformConfigurationAsync();
        }

        private async Task TryOpenWizardAsync()
        {
            try
            {
                await OpenWizardAsync();
            }
            catch (SetupException e)
            {
                HandleException(e, true);
            }
            catch (Exception e)
            {
                HandleException(e, true);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The stored code becomes the process exit code, whichever path triggered the
            // shutdown.
            e.ApplicationExitCode = (int) _errorCode;
            _logger?.Info($"Exit with error code: {_errorCode}({(int) _errorCode})\n");
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            // The secure directory is disposed once the silent run ends or, in wizard mode, as
            // soon as the window has been shown.
            using (ISecureDirectory secureDir = Scope.Resolve<Func<ISecureDirectory>>()())
            {
                await InitializeInstallerDataAsync(secureDir);
                base.OnStartup(e);

                // Silent mode shows no window; results are only logged, forwarded to Program and
                // reflected in the exit code.
                if (_config.SilentMode)
                {
                    if (!Program.IsOsSupported())
                    {
                        _logger.Error("Not supported version of Windows detected (Windows 11 required). Shutting down.");
                        // Exceptions thrown in this branch leave the async void handler and are
                        // raised on the dispatcher, where OnUnhandledException exits with
                        // INSTALL_FAILURE.
                        throw new SetupException(InternalErrorCode.Setup_OsNotSupported, "This software requires minimum Windows 11.");
                    }

                    // With a reboot pending, setup is skipped and the run reports
                    // SUCCESS_REBOOT_REQUIRED; ExtractDrivers mode is the exception and carries
                    // on.
                    if (_rebootPendingApi.IsRebootPending && _config.SetupMode != SetupMode.ExtractDrivers)
                    {
                        SetErrorCode(WindowsError.SUCCESS_REBOOT_REQUIRED);
                        // WORKAROUND Restarting setup after a first instance has been restarted will cause that files that exist before the driver setup (particullarily logs) are made inaccessible
                        Shutdown();
                        return;
                    }



                    var setupConfig = Scope.Resolve<ISetupConfig>();
                    setupConfig.ConfiguredMode = _config.SetupMode;
                    setupConfig.ExtractDriversRootPath = _config.ExtractDriversRootPath;
                    var setupModel = Scope.Resolve<ISetupModel>();
                    if (await setupModel.IsMinimalVersionConditionMet(setupConfig))
                    {
                        // Holds a result built from false flags and no errors unless RunSetup
                        // returns. If it throws, HandleException sets the exit code and requests
                        // shutdown, but execution still continues to the checks below.
                        ISetupResult result = new SetupResult(false, false, Array.Empty<InternalErrorCode>());
                        try
                        {
                            result = await setupModel.RunSetup(setupConfig);
                        }
                        catch (SetupException setupEx)
                        {
                            HandleException(setupEx);
                        }
                        catch (Exception ex)
                        {
                            HandleException(ex);
                        }

                        // Success with NeedReboot gives SUCCESS_REBOOT_REQUIRED, and success
                        // without it gives SUCCESS. Otherwise the stored code stays:
                        // INSTALL_FAILURE unless a handler changed it.
                        if (result.IsSuccessful)
                        {
                            if (result.NeedReboot)
                                SetErrorCode(WindowsError.SUCCESS_REBOOT_REQUIRED);
                            else
                                SetErrorCode(WindowsError.SUCCESS);
                        }
                        else
                        {
                            HandleErrorsFromSetupResult(result);
                        }
                    }
                    else
                    {
                        _logger.Error("Downgrade to this version of driver is not possible due to incompatible newer software is already installed.");
                        // A failed minimal version check means setup never runs; this exception
                        // also ends in OnUnhandledException.
                        throw new SetupException(InternalErrorCode.Setup_DowngradeNotAllowed, "Downgrade to this version of driver is not possible due to incompatible newer software is already installed.");
                    }

                    // Reached after a completed silent run; the stored code is applied in OnExit.
                    Shutdown();
                }
                else
                {
                    // Wizard mode: failures while opening are caught there and reported with a
                    // prompt.
                    await TryOpenWizardAsync();
                }
            }
        }

        /// <summary>
        /// Only logs fatal codes and forwards them to Program; it does not change the exit code.
        /// </summary>
        private void HandleErrorsFromSetupResult(ISetupResult result)
        {
            IErrorCodesHandler errorCodeHandler = Scope.Resolve<IErrorCodesHandler>();
            var fatalErrors = errorCodeHandler.GetFatalErrors(result.Errors);

            if (fatalErrors.Any())
                foreach (InternalErrorCode errorCode in fatalErrors)
                {
                    _logger.Error($"Fatal error occurred: {errorCode}");
                    Program.HandleExceptionToConsole((int)errorCode);
                }
        }

        /// <summary>
        /// Public so other code can set the exit code; the last value set before exit is the one
        /// reported.
        /// </summary>
        public void SetErrorCode(WindowsError errorCode)
        {
            _errorCode = errorCode;
        }
    }
}
