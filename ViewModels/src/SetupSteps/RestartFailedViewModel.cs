/*
 * Shown when the system restart could not be started. It offers only Quit, which closes through
 * the router. Its close reason makes any close happen without a prompt and return
 * SUCCESS_REBOOT_REQUIRED.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;
using Tools;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for restart failure (should inform user to close the application and driver setup and restart from within Windows)
/// </summary>
public class RestartFailedViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "RestartFailedDataTemplate";

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Constructor for RestartFailedViewModel
    /// </summary>
    public RestartFailedViewModel(IWizardRouter router)
    {
        router.ThrowOnNull(nameof(router));
        // The lambda captures the router, so Quit calls Close on the same router that was given
        // here.
        this.QuitCommand = new RelayCommand(
            () => router.Close()
            );

        this.CloseReason.ShouldPromptOpened = false;
        // This is the code FinishSetupViewModel uses when closed without restarting, since no
        // restart happened here either.
        this.CloseReason.CloseRetCode = WindowsError.SUCCESS_REBOOT_REQUIRED;
    }

    /// <summary>
    /// Command for "Exit" button
    /// </summary>
    public ICommand QuitCommand { get; }
}
