/*
 * Copies install progress from the setup model into a bindable percentage. The constructor
 * subscribes to the model's ProgressChanged, each reported value is copied to CurrentProgress, and
 * the handler detaches once a value of 100 or more arrives. The step also turns off IsCloseEnabled
 * for as long as it exists.
 */
using System.Runtime.CompilerServices;
using Interfaces;
using Interfaces.ViewModels;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for progress during installation
/// </summary>
public class SetupProgressViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "SetupProgressDataTemplate";

    /// <summary>
    /// Interface linking to installation model
    /// </summary>
    private readonly ISetupModel _model;

    /// <summary>
    /// Current setup progress
    /// </summary>
    private int _progress;

    /// <summary>
    /// Constructor for SetupProgressViewModel
    /// </summary>
    /// <param name="model">Model for retrieval of setup progress</param>
    public SetupProgressViewModel(ISetupModel model)
    {
        _model = model;

        // Subscribing in the constructor records progress reported even before the step is shown.
        // Because the step is registered as a single instance, this subscription is made once.
        _model.ProgressChanged += OnProgressChanged;
        // Overrides the base default of true, and nothing here sets it back.
        this.IsCloseEnabled = false;
    }

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Actual installation progress in percents, shoud be 0 to 100 value range
    /// </summary>
    public int CurrentProgress
    {
        get => _progress;
        private set
        {
            if (_progress != value)
            {
                _progress = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Method to be invoked when setup progress has changed.
    /// </summary>
    /// <param name="sender">Source objec of event</param>
    /// <param name="e">Event args, setup progress value</param>
    private void OnProgressChanged(object sender, int e)
    {
        CurrentProgress = e;

        // Values are not clamped, so 120 is stored as 120. For example, reports of 10, 55 and 100
        // update the value three times, and the third detaches the handler, so later reports, even
        // lower ones, no longer change CurrentProgress.
        if (CurrentProgress >= 100)
        {
            _model.ProgressChanged -= OnProgressChanged;
        }
    }
}
