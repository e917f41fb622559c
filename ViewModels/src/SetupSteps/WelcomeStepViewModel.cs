/*
 * Shows the kit version and whether this run upgrades or downgrades an existing install, and
 * starts the wizard's forward path. Every value is fixed in the constructor: the version text is
 * stored as given, and the two flags are derived from the one VersionChange value. Cancel is wired
 * straight to the router's Close, and Next always routes to the licence step.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for Welcome step. Shows basic product info.
/// </summary>
public class WelcomeStepViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Wizard router beeing source of steps
    /// </summary>
    private readonly IWizardRouter _router;

    /// <summary>
    /// Constructor for WelcomeStepViewModel
    /// </summary>
    /// <param name="kitVersion">Current kit version</param>
    /// <param name="versionChangeState">Kind of version change performed by this setup</param>
    /// <param name="router">Wizard router beeing source of steps</param>
    public WelcomeStepViewModel(string kitVersion, VersionChange versionChangeState, IWizardRouter router)
    {
        _router = router;
        // The method group binds to the router at once, so construction fails if the router passed
        // in is null.
        CancelCommand = new RelayCommand(router.Close);
        NextCommand = new RelayCommand(Next);
        KitVersion = kitVersion;
        // At most one flag is true, and any value other than Downgrade or Upgrade leaves both
        // false. For example, Upgrade gives IsUpgrade true and IsDowngrade false.
        IsDowngrade = versionChangeState == VersionChange.Downgrade;
        IsUpgrade = versionChangeState == VersionChange.Upgrade;
    }

    /// <inheritdoc/>
    public string DataTemplate => "WelcomeViewDataTemplate";

    /// <summary>
    /// Command for "Cancel" to be called.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Command for "Next" to be called
    /// </summary>
    public ICommand NextCommand { get; }

    /// <summary>
    /// Current kit version
    /// </summary>
    public string KitVersion { get; }

    /// <summary>
    /// Determines if packet is "downgrade" (it says if we're downgrading ex. 1.0 -> 0.9)
    /// </summary>
    public bool IsDowngrade { get; }

    /// <summary>
    /// Determines if packet is "upgrade" (it says if we're upgrading ex. 1.0 -> 2.0)
    /// </summary>
    public bool IsUpgrade { get; }

    /// <summary>
    /// Method to be invoked when user clicks "Next" button.
    /// </summary>
    private void Next()
    {
        // Nothing is checked here, because the licence step decides on its own whether the user
        // may go further.
        _router.MoveToStep(_router.LicenseStepViewModel);
    }
}
