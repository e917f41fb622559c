/*
 * Routes the setup wizard between its steps: welcome, license, driver warning note, progress,
 * finish with or without restart, and restart failed. MoveToErrorStep takes an exception, and
 * AfterSetup takes the running setup task, with or without an explicit finish view.
 */
using System;
using System.Threading.Tasks;
using Interfaces.SetupProcedures;

namespace Interfaces.ViewModels
{
    public interface IWizardRouter
    {
        ISetupStepViewModel DriverSetupWarningNoteViewModel { get; }

        ISetupStepViewModel FinishViewModel { get; }

        ISetupStepViewModel FinishWithoutRestartViewModel { get; }

        ISetupStepViewModel LicenseStepViewModel { get; }

        ISetupStepViewModel ProgressViewModel { get; }

        ISetupStepViewModel RestartFailedViewModel { get; }

        ISetupStepViewModel WelcomeViewModel { get; }

        void Close();

        void MoveToErrorStep(Exception ex);

        void MoveToStep(ISetupStepViewModel step);

        Task AfterSetup(
            Task<ISetupResult> setupTask,
            ISetupStepViewModel finishView);

        Task AfterSetup(Task<ISetupResult> setupTask);
    }
}
