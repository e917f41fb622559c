/*
 * Switches to a step of type T, which must be a step view model, or invokes application close.
 */
namespace Interfaces.ViewModels
{
    public interface IStepsSwitcher<T>
        where T : ISetupStepViewModel
    {
        void SwitchStep(T nextStepViewModel);

        void InvokeApplicationClose();
    }
}
