/*
 * One wizard step: its data template name, close settings, and whether closing is enabled.
 */
using System.ComponentModel;

namespace Interfaces.ViewModels
{
    public interface ISetupStepViewModel : INotifyPropertyChanged
    {
        string DataTemplate { get; }

        CloseReason CloseReason { get; }

        bool IsCloseEnabled { get; }
    }
}
