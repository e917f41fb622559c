/*
 * Main window view model that switches setup steps, notifies property changes, and has a loading
 * panel flag.
 */
using System.ComponentModel;

namespace Interfaces.ViewModels
{
    public interface IMainViewModel : IStepsSwitcher<ISetupStepViewModel>, INotifyPropertyChanged
    {
        bool IsLoadingPanelOpened { get; set; }
    }
}
