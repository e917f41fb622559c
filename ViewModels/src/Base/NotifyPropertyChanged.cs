/*
 * Base class for the view models' change notices. OnPropertyChanged raises PropertyChanged with
 * the calling member's name unless a name is passed, so a setter can call it with no argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ViewModels.Base;

/// <summary>
/// Base class for classes that implements <see cref="INotifyPropertyChanged"/> interface.
/// </summary>
public class NotifyPropertyChanged : INotifyPropertyChanged
{
    /// <summary>
    /// Occures when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // The null-conditional call raises nothing while no handler is attached, and it reads the
        // event only once before invoking it.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
