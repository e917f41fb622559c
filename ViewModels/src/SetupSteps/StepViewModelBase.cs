using ViewModels.Base;

namespace ViewModels.SetupSteps;

/// <summary>
/// Basic SetupStep VM. Implements common properties.
/// </summary>
public class StepViewModelBase : NotifyPropertyChanged
{
    /// <summary>
    /// Gets close reason for this step (it should be updated when step implementation determines cause of closure (success, problems, prompts etc.))
    /// </summary>
    public Interfaces.ViewModels.CloseReason CloseReason { get; } = new Interfaces.ViewModels.CloseReason();

    /// <summary>
    /// Determines if application closure should be aviable for this step viewmodel, initial value is true.
    /// </summary>
    public bool IsCloseEnabled { get; protected set; } = true;
}
