/*
 * Final step shown when setup finished and no restart is needed. It exposes its template name and
 * an Ok command, and leaves its inherited CloseReason at the defaults.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces.ViewModels;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for setup termination (should inform about finished setup process, while system does not need reboot)
/// </summary>
public class FinishWithoutRestartSetupViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "FinishWithoutRestartDataTemplate";
    private readonly IWizardRouter _router;

    /// <summary>
    /// Constructor for FinishWithoutRestartSetupViewModel
    /// </summary>
    /// <param name="router">Wizard router which closes the wizard</param>
    public FinishWithoutRestartSetupViewModel(IWizardRouter router)
    {
        _router = router;
        OkCommand = new RelayCommand(router.Close);
    }

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Command to be invoked when "Ok" button is clicked
    /// </summary>
    public ICommand OkCommand { get; }
}
