/*
 * Walks the user through install warnings one at a time, then routes to the right finish step. The
 * constructor turns the warning codes into a list of data template names through the error codes
 * handler and shows the first one straight away. Each Next removes the shown template from the
 * list and shows the new first one. Once the list is empty, the wizard moves to the restart finish
 * step when needReboot was true, or to the finish step without restart otherwise. With no warnings
 * at all, the constructor itself routes on to a finish step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces;
using Interfaces.Core;
using Interfaces.ViewModels;
using Tools;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for setup warnings (should inform user setup warnings like files in use, system needs reboot etc.)
/// </summary>
public class SetupWarningsViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "SetupWarningsDataTemplate";

    /// <summary>
    /// Wizard router beeing source of other steps
    /// </summary>
    private readonly IWizardRouter _router;

    /// <summary>
    /// List of warning datatemplates to be displayed
    /// </summary>
    private readonly List<string> _warningDataTemplates;

    /// <summary>
    /// Determines if setup warnings contains "need to restart" warning
    /// </summary>
    private readonly bool _needReboot;

    /// <summary>
    /// Currently displayed setup warning datatemplate
    /// </summary>
    private string _currentWarningDataTemplate;

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Command for "Next" button
    /// </summary>
    public ICommand NextCommand { get; }

    /// <summary>
    /// Currently displayed setup warning datatemplate
    /// </summary>
    public string CurrentWarningDataTemplate
    {
        get => _currentWarningDataTemplate;
        private set
        {
            if (_currentWarningDataTemplate != value)
            {
                _currentWarningDataTemplate = value;


                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Constructor for setup warnings view model
    /// </summary>
    /// <param name="router">Wizard router beeing source of steps</param>
    /// <param name="errorCodesHandler">Error codes handler to be used for warning info display</param>
    /// <param name="needReboot">Determines if setup warnings contains "need to restart" warning</param>
    /// <param name="warningCodes">List of warning codes to be displayed</param>
    public SetupWarningsViewModel(IWizardRouter router, IErrorCodesHandler errorCodesHandler, bool needReboot, IEnumerable<InternalErrorCode> warningCodes)
    {
        _router = router;
        // ToList copies the handler's result once into a private list, and Next then removes
        // entries from that list.
        _warningDataTemplates = errorCodesHandler.GetFilteredWarningsDataTemplates(warningCodes).ToList();
        _needReboot = needReboot;
        NextCommand = new RelayCommand(this.Next);

        // Called last, after the router and _needReboot are set, because an empty list routes
        // straight to a finish step from inside the constructor.
        this.MoveToNextWarning();
    }

    /// <summary>
    /// Method to be invoked when user clicks "Next" button
    /// </summary>
    private void Next()
    {
        // Remove deletes only the first matching entry, and that entry is the one shown, because
        // the shown template is always the list's first item. Duplicate names therefore each take
        // their own Next click. For example, [A, B, A] shows A, then B, then A, then finishes. For
        // [A, A] the second A raises no change notice, because the name does not change.
        _warningDataTemplates.Remove(CurrentWarningDataTemplate);
        MoveToNextWarning();
    }

    /// <summary>
    /// Method which handles warning (switch to next warning or switch to finish step)
    /// </summary>
    private void MoveToNextWarning()
    {
        if (_warningDataTemplates.IsEmpty())
        {
            MoveToFinishStep();
        }
        else
        {
            // The list is not empty here, so this is always its first entry.
            CurrentWarningDataTemplate = _warningDataTemplates.FirstOrDefault();
        }
    }

    /// <summary>
    /// Method which which switch to finish step
    /// </summary>
    private void MoveToFinishStep()
    {
        // For example, needReboot true with warnings [A] shows A, and one Next click leads to
        // FinishViewModel.
        if (_needReboot)
        {
            _router.MoveToStep(_router.FinishViewModel);
        }
        else
        {
            _router.MoveToStep(_router.FinishWithoutRestartViewModel);
        }
    }
}
