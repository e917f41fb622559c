/*
 * Implements ICommand by forwarding to delegates given at construction. The parameterless overload
 * wraps its action and optional condition into the object-taking form, and the wrappers ignore the
 * command parameter. A missing condition becomes one that always allows execution, and
 * CanExecuteChanged is raised only when RefreshCanExecute is called.
 */
using System;
using System.Windows.Input;

namespace ViewModels.Base;

/// <summary>a class which handles commands.</summary>
public class RelayCommand : ICommand
{
    /// <summary>reads an object, see if it's null or not, and calls on condition to the canItExecetue.</summary>
        readonly Predicate<object> _canExecute;
    
    /// <summary>reads an object, see if it's null or not, and calls on condition to the execute (if it's valid).</summary>
        readonly Action<object> _execute;

    /// <summary>RelayCommand comstructor, calls upon a simple action recipe</summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            :this(
                 (o) => execute(), 
                 (o) => canExecute?.Invoke() ?? true ) 
        {
    }
    
    /// <summary>RelayCommand comstructor, calls upon a predicate recipe</summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            // Replacing null with an always-true predicate makes CanExecute return true when no
            // condition was given, so new RelayCommand(Next) is always enabled.
            _canExecute = canExecute?? (_ => true) ;
        }

    /// <summary>Occurs when the ability of the command to execute may have changed.</summary>
        public event EventHandler CanExecuteChanged;

    /// <summary>is executed before an attempted execution, looks at the _canExecute from te previous functions and checks if a predicate object is null or not.</summary>
        public bool CanExecute(object parameter)
        {
            // Execute does not consult this result, so the action is blocked only by callers that
            // check CanExecute first.
            return _canExecute == null || _canExecute(parameter);
        }

    /// <summary>executes a condition, if it's valid._execute passes the parameter into the conditions of the class.</summary>
        public void Execute(object parameter)
        {
            // The action is not null-checked when stored, so a null action is noticed only when
            // the command runs.
            _execute(parameter);
        }

    /// <summary>Refreshes the CanExecuteChanged event.</summary>
        public void RefreshCanExecute()
        {
            // A condition that depends on changing state is queried again only after the owner
            // calls this method.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
}
