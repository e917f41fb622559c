/*
 * Shows the licence text and allows moving forward only after the user accepts it. Setting
 * IsLicenseAccepted recomputes IsNextEnabled, which the view can use to enable Next. Next acts
 * only when the platform configuration reports the platform as supported: it records driver mode
 * in the setup config and then routes to the driver warning step. Back returns to the welcome
 * step.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for license step, shoud allos user to read license and accept
/// </summary>
public class LicenseStepViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for this step
    /// </summary>
    private const string _dataTemplate = "LicenseViewDataTemplate";

    /// <summary>
    /// Determines if "Next" step should be enabled (states if unser accepted license)
    /// </summary>
    private bool _isNextEnabled;

    /// <summary>
    /// Determines if user has accepted license
    /// </summary>
    private bool? _isLicenseAccepted;

    /// <summary>
    /// Wizard router beeing source of other steps
    /// </summary>
    private readonly IWizardRouter _router;

    /// <summary>
    /// Setup config also to be updated (it containes setup mode which user selected here)
    /// </summary>
    private readonly ISetupConfig _setupConfig;
    /// <summary>
    /// Read on every Next click, and its IsPlatformSupported answer decides whether the wizard may
    /// leave this step going forward.
    /// </summary>
    private readonly IPlatformConfiguration _platformConfiguration;

    /// <summary>
    /// Constructor for LicenseStepViewModel
    /// </summary>
    /// <param name="router">Wizard router beeing source of steps</param>
    /// <param name="setupConfig">Setup config which receives the setup mode</param>
    /// <param name="platformConfiguration">Platform configuration deciding if setup may go on</param>
    /// <param name="licenseLoader">License loader which has loaded the license before the wizard opened</param>
    public LicenseStepViewModel(IWizardRouter router, ISetupConfig setupConfig, IPlatformConfiguration platformConfiguration, ILicenseLoader licenseLoader)
    {
        _router = router;
        _setupConfig = setupConfig;
        _platformConfiguration = platformConfiguration;
        LicenseContent = licenseLoader.LicenseContent;
        CancelCommand = new RelayCommand(router.Close);
        NextCommand = new RelayCommand(Next);
        BackCommand = new RelayCommand(Back);
    }

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// String with license content.
    /// </summary>
    public string LicenseContent { get; }

    /// <summary>
    /// Determines if "Next" step should be enabled (states if unser accepted license)
    /// </summary>
    public bool IsNextEnabled
    {
        get => _isNextEnabled;
        set
        {
            if (_isNextEnabled != value)
            {
                _isNextEnabled = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Determines if user has accepted license
    /// </summary>
    public bool? IsLicenseAccepted
    {
        get => _isLicenseAccepted;
        set
        {
            if (_isLicenseAccepted != value)
            {
                _isLicenseAccepted = value;
                // A null acceptance counts as not accepted, so Next is enabled only while the
                // value is exactly true.
                IsNextEnabled = _isLicenseAccepted ?? false;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Command to invoke setup cancellation. It is controlled from within the wizard.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Next step command
    /// </summary>
    public ICommand NextCommand { get; }

    /// <summary>
    /// Back step command
    /// </summary>
    public ICommand BackCommand { get; }

    /// <summary>
    /// Method to be invoked when user clicks "Next" button.
    /// </summary>
    private void Next()
    {
        // When the platform is not supported the click does nothing: the mode is not written and
        // the step does not change.
        if (_platformConfiguration.IsPlatformSupported)
        {
            // The mode is written before routing, so it is already set in this config object when
            // the install later runs from the warning step.
            _setupConfig.ConfiguredMode = SetupMode.InstallDriver;
            _router.MoveToStep(_router.DriverSetupWarningNoteViewModel);
        }
    }

    /// <summary>
    /// Method to be invoked when user clicks "Back" button
    /// </summary>
    private void Back()
    {
        // Back does not clear IsLicenseAccepted, and because the step is registered as a single
        // instance, coming back here shows the earlier choice.
        _router.MoveToStep(_router.WelcomeViewModel);
    }
}
