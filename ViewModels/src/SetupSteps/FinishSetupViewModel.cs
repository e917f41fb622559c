/*
 * Final step after an install that needs a system restart. While this step is shown, closing the
 * wizard prompts first, using the restart-prompt resource key, and exits with
 * SUCCESS_REBOOT_REQUIRED. Restart asks the system API to reboot. If that fails, the wizard
 * moves to the restart-failed step. Otherwise the close reason switches to closing at once with
 * SUCCESS_REBOOT_INITIATED, and the router closes the wizard.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for setup termination (should inform about need to reboot the system)
/// </summary>
public class FinishSetupViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "FinishSetupDataTemplate";
    /// <summary>
    /// Key stored in CloseReason.CloseInformationKey to identify the text of the close prompt.
    /// </summary>
    private const string _closeWarningResourceKey = "CLOSE_RESTART_APP_PROMPT";
    private readonly ISystemRestartApi _systemRestartApi;
    private readonly IWizardRouter _router;

    /// <summary>
    /// Constructor for FinishSetupViewModel
    /// </summary>
    /// <param name="systemRestartApi">System api which has information about need to reboot the system</param>
    /// <param name="router">Wizard router beeing source of steps</param>
    public FinishSetupViewModel(ISystemRestartApi systemRestartApi, IWizardRouter router)
    {
        _router = router;
        _systemRestartApi = systemRestartApi;
        this.CloseReason.CloseInformationKey = _closeWarningResourceKey;
        // Default exit code for a close without restarting, which Restart replaces only when the
        // reboot request succeeds.
        this.CloseReason.CloseRetCode = WindowsError.SUCCESS_REBOOT_REQUIRED;
        this.CloseReason.ShouldPromptOpened = true;
        this.RestartCommand = new RelayCommand(this.Restart);
    }

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Command to be invoked when "Restart" button is clicked
    /// </summary>
    public ICommand RestartCommand { get; }

    /// <summary>
    /// Method to be invoked to restart the whole system. If the restart fails, switches to the step which tells the user to close the application and driver setup and restart from within Windows.
    /// </summary>
    private void Restart()
    {
        // False means the reboot was not started, so the wizard stays open on the restart-failed
        // step, and that step's own close reason applies from then on.
        if (!_systemRestartApi.RestartSystem())
        {
            _router.MoveToStep(_router.RestartFailedViewModel);
        }
        else
        {
            // These values are changed before Close, so any close that reads this step's
            // CloseReason from now on closes without a prompt and returns
            // SUCCESS_REBOOT_INITIATED.
            this.CloseReason.ShouldPromptOpened = false;
            this.CloseReason.CloseRetCode = WindowsError.SUCCESS_REBOOT_INITIATED;
            _router.Close();
        }
    }
}
