/*
 * Warns the user before the driver install and starts the install on Next. Next first switches the
 * wizard to the progress step. It then runs the setup model with the setup config and passes the
 * result to the router's AfterSetup, which decides what comes after the install. Back returns to
 * the licence step.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for setup warning step (should inform that driver installation will cause reset)
/// </summary>
public class DriverSetupWarningNoteViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "DriverSetupWarningNoteDataTemplate";

    /// <summary>
    /// Setup model for triggering install proccess
    /// </summary>
    private readonly ISetupModel _setupModel;

    /// <summary>
    /// Wizard router beeing source of other steps
    /// </summary>
    private readonly IWizardRouter _router;

    /// <summary>
    /// Setup config for triggering install proccess
    /// </summary>
    private readonly ISetupConfig _setupConfig;

    /// <summary>
    /// Constructor for DriverSetupWarningNoteViewModel
    /// </summary>
    /// <param name="setupModel">Setup model for triggering install proccess</param>
    /// <param name="router">Wizard router beeing source of steps</param>
    /// <param name="setupConfig">Setup config for triggering install proccess</param>
    public DriverSetupWarningNoteViewModel(ISetupModel setupModel, IWizardRouter router, ISetupConfig setupConfig)
    {
        _setupModel = setupModel;
        _router = router;
        _setupConfig = setupConfig;
        NextCommand = new RelayCommand(Next);
        BackCommand = new RelayCommand(Back);
        CancelCommand = new RelayCommand(router.Close);
    }

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Command for "Next" button
    /// </summary>
    public ICommand NextCommand { get; }

    /// <summary>
    /// Command for "Back" button
    /// </summary>
    public ICommand BackCommand { get; }

    /// <summary>
    /// Command for "Cancel" button
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Method to be invoked when user clicks "Back" button
    /// </summary>
    private void Back()
    {
        _router.MoveToStep(_router.LicenseStepViewModel);
    }

    /// <summary>
    /// Method to be invoked when user clicks "Next" button
    /// </summary>
    private async void Next()
    {
        // Switching first puts the progress step on screen while RunSetup works, and that step's
        // own ProgressChanged subscription updates the percentage.
        _router.MoveToStep(_router.ProgressViewModel);

        // Whatever RunSetup returns is handed to AfterSetup. Awaiting AfterSetup keeps this
        // handler running until the router has finished its own handling of the setup result.
        await _router.AfterSetup(_setupModel.RunSetup(_setupConfig));
    }
}
