/*
 * Reports that setup failed, listing the given error messages and the log file path, and lets the
 * user quit. Its CloseReason is fixed at construction. Closing through the main view model
 * therefore ends at once with WindowsError.INSTALL_FAILURE, while Quit calls the callback given to the
 * constructor instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Interfaces.Core.SystemApi;
using Interfaces.ViewModels;
using NLog;
using Tools;
using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// ViewModel for setup failure step. Should inform user setup failed and display error codes.
/// </summary>
public class SetupFailedViewModel : StepViewModelBase, ISetupStepViewModel
{
    /// <summary>
    /// Datatemplate for step
    /// </summary>
    private const string _dataTemplate = "SetupFailedDataTemplate";

    /// <summary>
    /// Logger (also used for retrieval of logfile path)
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Constructor for SetupFailedViewModel
    /// </summary>
    /// <param name="logger">Logger</param>
    /// <param name="errorMessages">List of error messages to be displayed</param>
    /// <param name="cancelAction">Action to be invoked when user decides to quit</param>
    public SetupFailedViewModel(ILogger logger, IEnumerable<string> errorMessages, Action cancelAction)
    {
        logger.ThrowOnNull(nameof(logger));
        _logger = logger;
        CloseReason.CloseRetCode = WindowsError.INSTALL_FAILURE;
        // False makes MainViewModel close immediately instead of opening the confirmation dialog.
        CloseReason.ShouldPromptOpened = false;
        // The sequence is stored by reference and not copied, so a lazily built sequence is
        // enumerated again each time the view reads it.
        ErrorMessages = errorMessages;
        // Quit ends the wizard through this callback, not through the step's CloseReason.
        QuitCommand = new RelayCommand(cancelAction);
    }

    /// <inheritdoc/>
    public string DataTemplate => _dataTemplate;

    /// <summary>
    /// Path to logfile
    /// </summary>
    public string LogPath => _logger.LogPath();

    /// <summary>
    /// List of error messages to be displayed
    /// </summary>
    public IEnumerable<string> ErrorMessages { get; }

    /// <summary>
    /// Command for "Exit" button
    /// </summary>
    public ICommand QuitCommand { get; }
}
