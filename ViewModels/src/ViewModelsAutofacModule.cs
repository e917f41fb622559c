/*
 * Registers the wizard's main view model and every step view model with Autofac as single
 * instances, so each resolve from one container returns the same object and a step keeps its state
 * when the wizard comes back to it. The main view model is exposed only as IMainViewModel and is
 * built around the callback that ends the application. The welcome and setup-failure steps are
 * built by lambdas from the values handed to them, and the other steps are built from their
 * constructors by type.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Interfaces.Core.SystemApi;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using NLog;
using ViewModels;
using ViewModels.SetupSteps;

public class ViewModelsAutofacModule : Module
{
    /// <summary>
    /// Override to add registrations to the container.
    /// </summary>
    /// <remarks>
    /// Note that the ContainerBuilder parameter is unique to this module.
    /// </remarks>
    /// <param name="builder">The builder through which components can be
    /// registered.</param>
    protected override void Load(ContainerBuilder builder)
    {
        builder.Register((Action<WindowsError> closeAction) => new MainViewModel(closeAction)).As<IMainViewModel>().SingleInstance();
        // The Version is turned into text before it reaches the step, so a kit version of 2.1.0 is
        // shown as the string "2.1.0".
        builder.Register((Version kitVersion, VersionChange versionChangeState, IWizardRouter router) => 
                new WelcomeStepViewModel(kitVersion.ToString(), versionChangeState, router))
            .SingleInstance();
        builder.RegisterType<LicenseStepViewModel>().SingleInstance();
        builder.RegisterType<DriverSetupWarningNoteViewModel>().SingleInstance();
        builder.RegisterType<SetupProgressViewModel>().SingleInstance();
        builder.RegisterType<FinishSetupViewModel>().SingleInstance();
        builder.RegisterType<FinishWithoutRestartSetupViewModel>().SingleInstance();
        builder.RegisterType<RestartFailedViewModel>().SingleInstance();
        builder.RegisterType<SetupWarningsViewModel>().SingleInstance();
        builder.RegisterType<SetupFailedViewModel>().SingleInstance();
        
        builder.Register((ILogger logger, IEnumerable<string> errorMessages, Action closeAction) => 
                new SetupFailedViewModel(logger, errorMessages, closeAction))
            .SingleInstance();
    }
}
