/*
 * Drives the wizard's step view models without WPF, joined by RecordingRouter, which records the
 * step moved to, the closes and the setup task a step starts. The main flow test builds the steps
 * over SetupHarness, so Next on the warning step runs a real setup against the fake installer.
 * Other tests cover licence loading under several UI cultures, a licence step on an unsupported
 * platform, and the close prompt with its exit codes. They also cover the finish and restart
 * steps, the warnings step and the user-facing error messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Autofac;
using Core.EmbeddedResources;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using NLog;
using Tools;
using ViewModels;
using ViewModels.SetupSteps;
using Xunit;

namespace SetupTSE.Tests
{
    /// <summary>
    /// WizardRouter needs a running WPF application, so the steps are joined here by a router that
    /// records where they send the wizard.
    /// </summary>
    internal class RecordingRouter : IWizardRouter
    {
        /// <summary>
        /// Holds the last step passed to MoveToStep, or null when no step has moved yet.
        /// </summary>
        public ISetupStepViewModel Current { get; private set; }
        /// <summary>
        /// Captured by AfterSetup so that a test can await the run that a step started.
        /// </summary>
        public Task<ISetupResult> SetupTask { get; private set; }
        public int CloseCalls { get; private set; }

        /// <summary>
        /// Tests set these, and the steps read them to find where to send the wizard.
        /// </summary>
        public ISetupStepViewModel DriverSetupWarningNoteViewModel { get; set; }
        public ISetupStepViewModel FinishViewModel { get; set; }
        public ISetupStepViewModel FinishWithoutRestartViewModel { get; set; }
        public ISetupStepViewModel LicenseStepViewModel { get; set; }
        public ISetupStepViewModel ProgressViewModel { get; set; }
        public ISetupStepViewModel RestartFailedViewModel { get; set; }
        public ISetupStepViewModel WelcomeViewModel { get; set; }

        public void Close() => CloseCalls++;

        /// <summary>
        /// Any move to the error step fails the test, keeping the cause as the inner exception.
        /// </summary>
        public void MoveToErrorStep(Exception ex) => throw new InvalidOperationException("Unexpected error step", ex);

        public void MoveToStep(ISetupStepViewModel step) => Current = step;

        /// <summary>
        /// The finish view is ignored; only the task is recorded.
        /// </summary>
        public Task AfterSetup(Task<ISetupResult> setupTask, ISetupStepViewModel finishView) => AfterSetup(setupTask);

        public Task AfterSetup(Task<ISetupResult> setupTask)
        {
            SetupTask = setupTask;
            // The setup task itself is returned, so awaiting AfterSetup waits for the setup.
            return setupTask;
        }
    }

    internal class FakeSystemRestartApi : ISystemRestartApi
    {
        public bool Succeeds { get; set; }

        /// <summary>
        /// Succeeds starts false, so a restart fails until a test changes it.
        /// </summary>
        public bool RestartSystem() => Succeeds;
    }

    public class WizardTests
    {
        [Fact]
        public async Task WizardGoesFromWelcomeThroughTheAcceptedLicenceToTheInstall()
        {
            // The installed 1.0 is below the INF's 1.5.1.1047, so the welcome step reports an
            // upgrade.
            using (var harness = new SetupHarness(SetupHarness.TseDevice("1.0")))
            {
                var router = new RecordingRouter();
                var setupConfig = harness.Scope.Resolve<ISetupConfig>();
                var model = harness.Scope.Resolve<ISetupModel>();
                // The licence must be loaded before the licence step reads its content.
                var licenseLoader = new LicenseLoader(new EmbeddedResourceExtractor(LogManager.GetCurrentClassLogger(), typeof(PackageVersions).Assembly));
                await licenseLoader.LoadLicenseAsync();

                var welcome = new WelcomeStepViewModel(PackageVersions.KitVersion.ToString(), harness.Scope.Resolve<VersionChange>(), router);
                var license = new LicenseStepViewModel(router, setupConfig, harness.Scope.Resolve<IPlatformConfiguration>(), licenseLoader);
                var warning = new DriverSetupWarningNoteViewModel(model, router, setupConfig);
                var progress = new SetupProgressViewModel(model);
                // The router must know the steps before any command runs, since each command moves
                // to one of them.
                router.LicenseStepViewModel = license;
                router.DriverSetupWarningNoteViewModel = warning;
                router.ProgressViewModel = progress;
                router.WelcomeViewModel = welcome;

                Assert.True(welcome.IsUpgrade);
                welcome.NextCommand.Execute(null);
                Assert.Same(license, router.Current);
                Assert.Contains("placeholder licence", license.LicenseContent);

                // Next stays disabled until the licence is accepted.
                Assert.False(license.IsNextEnabled);
                license.IsLicenseAccepted = true;
                Assert.True(license.IsNextEnabled);
                license.NextCommand.Execute(null);
                Assert.Same(warning, router.Current);
                // The licence step writes the install mode into the shared config that the setup
                // later reads.
                Assert.Equal(SetupMode.InstallDriver, setupConfig.ConfiguredMode);

                // Back returns to the licence step, and Next is run again to return to the warning
                // step.
                warning.BackCommand.Execute(null);
                Assert.Same(license, router.Current);
                license.NextCommand.Execute(null);

                // Next moves to the progress step and hands the setup task to the router.
                warning.NextCommand.Execute(null);
                Assert.Same(progress, router.Current);
                // Close is checked before the task is awaited, while the setup may still be
                // running.
                Assert.False(progress.IsCloseEnabled);
                var result = await router.SetupTask;
                Assert.True(result.IsSuccessful);
                Assert.Equal(harness.Inf.Path, harness.Installer.InstalledPath);

                // Cancel closes through the router.
                warning.CancelCommand.Execute(null);
                Assert.Equal(1, router.CloseCalls);
            }
        }

        [Fact]
        public async Task LicenceLoadsForTheTagsThatTheLoaderPicksWithoutChecking()
        {
            // The UI culture is changed below and restored in finally so that later tests do not
            // see it.
            var uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                foreach (var name in new[] { "zh-CN", "zh-TW", "nb-NO" })
                {
                    // Each tag must lead to a licence with the placeholder text.
                    CultureInfo.CurrentUICulture = new CultureInfo(name);
                    var licenseLoader = new LicenseLoader(new EmbeddedResourceExtractor(LogManager.GetCurrentClassLogger(), typeof(PackageVersions).Assembly));
                    await licenseLoader.LoadLicenseAsync();
                    Assert.Contains("placeholder licence", licenseLoader.LicenseContent);
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void LicenceNextStaysOnUnsupportedPlatform()
        {
            using (var harness = new SetupHarness())
            {
                var router = new RecordingRouter();
                var setupConfig = harness.Scope.Resolve<ISetupConfig>();
                // The loader is never loaded here, since Next on an unsupported platform does not
                // leave the step.
                var license = new LicenseStepViewModel(router, setupConfig, harness.Scope.Resolve<IPlatformConfiguration>(), new LicenseLoader(null));
                license.IsLicenseAccepted = true;

                license.NextCommand.Execute(null);

                // The router never moved and the mode stayed at Default.
                Assert.Null(router.Current);
                Assert.Equal(SetupMode.Default, setupConfig.ConfiguredMode);
            }
        }

        [Fact]
        public void ClosePromptYesExitsWithTheStepsCode()
        {
            // The real container is used without the harness; the exit-code callback is passed in
            // as a typed parameter and collects each code.
            using (var scope = AutofacConfiguration.RegisterAndBeginLifetimeScope())
            {
                var exitCodes = new List<WindowsError>();
                var main = (MainViewModel)scope.Resolve<IMainViewModel>(new TypedParameter(typeof(Action<WindowsError>), (Action<WindowsError>)exitCodes.Add));
                var router = new RecordingRouter();

                main.SwitchStep(new FinishSetupViewModel(new FakeSystemRestartApi(), router));
                // Closing on the finish step opens the prompt without exiting.
                main.CloseCommand.Execute(null);
                Assert.True(main.IsCloseDialogOpened);
                Assert.Empty(exitCodes);
                // No closes the prompt and still sends no code.
                main.NoCommand.Execute(null);
                Assert.False(main.IsCloseDialogOpened);
                main.InvokeApplicationClose();
                main.YesCommand.Execute(null);
                // Yes passes the finish step's code to the callback exactly once.
                Assert.Equal(WindowsError.SUCCESS_REBOOT_REQUIRED, Assert.Single(exitCodes));

                // A failure step closes at once, without the prompt.
                main.SwitchStep(new SetupFailedViewModel(LogManager.GetCurrentClassLogger(), new[] { "failed" }, router.Close));
                main.CloseCommand.Execute(null);
                // The failure step sends its code straight away, as the second entry.
                Assert.Equal(WindowsError.INSTALL_FAILURE, exitCodes[1]);
            }
        }

        [Fact]
        public void FinishStepRestartsOrFallsBackToRestartFailed()
        {
            // The restart-failed step gets its own router, so its moves do not touch the one
            // checked here.
            var router = new RecordingRouter { RestartFailedViewModel = new RestartFailedViewModel(new RecordingRouter()) };
            var restartApi = new FakeSystemRestartApi();
            var finish = new FinishSetupViewModel(restartApi, router);

            // The restart fails, so the wizard moves to the restart-failed step without closing.
            finish.RestartCommand.Execute(null);
            Assert.Same(router.RestartFailedViewModel, router.Current);
            Assert.Equal(0, router.CloseCalls);

            restartApi.Succeeds = true;
            // A successful restart closes the wizard with no prompt and the reboot-initiated code.
            finish.RestartCommand.Execute(null);
            Assert.Equal(1, router.CloseCalls);
            Assert.False(finish.CloseReason.ShouldPromptOpened);
            Assert.Equal(WindowsError.SUCCESS_REBOOT_INITIATED, finish.CloseReason.CloseRetCode);

            // This step shares the router, so its Ok makes the second close.
            var withoutRestart = new FinishWithoutRestartSetupViewModel(router);
            withoutRestart.OkCommand.Execute(null);
            Assert.Equal(2, router.CloseCalls);
        }

        [Fact]
        public void WarningsShowTheirTemplatesThenLeadToTheFinishStep()
        {
            var handler = new ErrorCodesHandler();
            var router = new RecordingRouter { FinishViewModel = new FinishSetupViewModel(new FakeSystemRestartApi(), new RecordingRouter()) };
            var errors = new[] { InternalErrorCode.SetupProcedure_DriverInjectionFailed, InternalErrorCode.Setup_InstallationFailed };

            // Of the two codes only Setup_InstallationFailed is fatal; the injection failure stays
            // a warning.
            Assert.Equal(InternalErrorCode.Setup_InstallationFailed, Assert.Single(handler.GetFatalErrors(errors)));
            var warnings = handler.GetWarningCodesForUser(errors);
            var step = new SetupWarningsViewModel(router, handler, true, warnings);

            // The first warning's template is shown at once, and the router does not move until
            // Next.
            Assert.Equal("DriverInjectionFailedDataTemplate", step.CurrentWarningDataTemplate);
            Assert.Null(router.Current);
            step.NextCommand.Execute(null);
            Assert.Same(router.FinishViewModel, router.Current);
        }

        [Fact]
        public void ErrorMessagesComeFromTheLanguageResources()
        {
            var handler = new ErrorCodesHandler();

            // A SetupException gives the same message as its code alone.
            Assert.Equal("Unsupported platform detected!", handler.GetUserFriendlyMessage(InternalErrorCode.Setup_PlatformNotSupported));
            Assert.Equal("Unsupported platform detected!", handler.GetUserFriendlyMessage(new Core.SetupException(InternalErrorCode.Setup_PlatformNotSupported, "x")));
            Assert.StartsWith("An error occurred.", handler.GetUserFriendlyMessage(InternalErrorCode.Setup_InstallationFailed));
            // An exception that carries no setup code gets the generic text.
            Assert.Equal(Localization.Languages.Resources.ERROR_GENERIC, handler.GetUserFriendlyMessage(new InvalidOperationException()));
        }
    }
}
