/*
 * Holds the step the wizard is showing and runs the two-stage close of the application. SwitchStep
 * replaces the current step and raises a change notice, so the view can show the new step's
 * template. CloseCommand and InvokeApplicationClose both ask the current step's CloseReason
 * whether to prompt, then either open the confirmation dialog or call the close callback at once.
 * YesCommand finishes a prompted close with the same step's return code, and NoCommand only hides
 * the dialog. A step must be set before any close is requested, because CurrentStep is read
 * without a null check.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;
using ViewModels.Base;

namespace ViewModels;

/// <summary>
/// Class designed to be main viewmodel for whole application.
/// </summary>
public class MainViewModel : NotifyPropertyChanged, IMainViewModel, IStepsSwitcher<ISetupStepViewModel>
{
    /// <summary>
    /// Action to be called when actually closing app is needed.
    /// </summary>
    private readonly Action<WindowsError> _closeAction;

    /// <summary>
    /// Actualy processed step
    /// </summary>
    private ISetupStepViewModel _currentStep;

    /// <summary>
    /// Determines if close dialog should be shown.
    /// </summary>
    private bool _isCloseDialogOpened;

    /// <summary>
    /// Determines if current view should be covered by loading panel.
    /// </summary>
    private bool _isLoadingPanelOpened;

    /// <summary>
    /// Constructor for MainViewModel
    /// </summary>
    /// <param name="closeAction">Action called to force close on app. Typically app should require user confirmation so this action should be called by proper viewmodel.</param>
    public MainViewModel(Action<WindowsError> closeAction)
    {
        // The callback receives the exit code taken from the current step's CloseReason, and this
        // class ends the application only through it.
        _closeAction = closeAction;

        YesCommand = new RelayCommand(CloseApp);
        // Declining only hides the dialog, so the current step and its close reason stay as they
        // were.
        NoCommand = new RelayCommand(() => IsCloseDialogOpened = false);
        CloseCommand = new RelayCommand(OpenCloseDialog);
    }

    /// <summary>
    /// Currently displayed step viewmodel;
    /// </summary>
    public ISetupStepViewModel CurrentStep
    {
        get => _currentStep;
        private set
        {
            // A reference equal to the current step raises no notice, so switching to the step
            // already shown does not refresh the view.
            if (_currentStep != value)
            {
                _currentStep = value;
                OnPropertyChanged(nameof(CurrentStep));
            }
        }
    }

    /// <summary>
    /// Determines if close dialog should be shown.
    /// </summary>
    public bool IsCloseDialogOpened
    {
        get => _isCloseDialogOpened;
        set
        {
            // Setting the same value again raises no PropertyChanged, so repeated clicks do not
            // notify the view again.
            if (_isCloseDialogOpened != value)
            {
                _isCloseDialogOpened = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Determines if current view should be covered by loading panel.
    /// </summary>
    public bool IsLoadingPanelOpened
    {
        get => _isLoadingPanelOpened;
        set
        {
            if (_isLoadingPanelOpened != value)
            {
                _isLoadingPanelOpened = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Command which should be called when application close need to be invoked.
    /// </summary>
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Command to be invoked when app close is confirmed.
    /// </summary>
    public ICommand YesCommand { get; }

    /// <summary>
    /// Command to be invoked when app close is cancelled.
    /// </summary>
    public ICommand NoCommand { get; }

    /// <summary>
    /// Invokes application close, can be duaring confirmation if current step allows closure.
    /// </summary>
    public void InvokeApplicationClose()
    {
        // Goes through the same check as CloseCommand, so a close requested in code still honours
        // the current step's prompt setting.
        OpenCloseDialog();
    }

    /// <summary>
    /// Method to be called when transition for step should happen.
    /// </summary>
    /// <param name="nextStepViewModel"></param>
    public void SwitchStep(ISetupStepViewModel nextStepViewModel)
    {
        CurrentStep = nextStepViewModel;
    }

    /// <summary>
    /// Method to be called when final close confirmation is clicked. Calls registered close action.
    /// </summary>
    private void CloseApp()
    {
        // The return code is read when the user confirms, not when the dialog opened, so if the
        // step changed its CloseReason in between, the newer code is used.
        _closeAction(CurrentStep.CloseReason.CloseRetCode);
    }

    /// <summary>
    /// Method to be called when app close is first invoked. If current step does not allow closing app will be closed without confirmation, otherwise close confirmation will be displayed.
    /// </summary>
    private void OpenCloseDialog()
    {
        // Only a value equal to true opens the dialog, and any other value closes at once. For
        // example, SetupFailedViewModel sets it to false, so closing on that step exits straight
        // away with WindowsError.INSTALL_FAILURE. FinishSetupViewModel sets it to true, so the prompt is
        // shown first.
        if (CurrentStep.CloseReason.ShouldPromptOpened == true)
        {
            IsCloseDialogOpened = true;
        }
        else
        {
            _closeAction(CurrentStep.CloseReason.CloseRetCode);
        }
    }
}
