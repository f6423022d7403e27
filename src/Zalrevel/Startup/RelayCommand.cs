/*
 * ICommand that hands Execute to a stored action and CanExecute to an optional predicate; having
 * no predicate means the command is always enabled.
 */
namespace Zalrevel.Startup
{
    /// <summary>
    /// Command class for binding to a button in xaml
    /// </summary>
    using System;
    using System.Windows.Input;

    internal class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion Fields

        #region constructor

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null action is rejected up front, so Execute never has to check for it.
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion constructor

        #region CanExecute

        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight to WPF's CommandManager.RequerySuggested, so bound controls
            // re-query CanExecute whenever WPF suggests it, and this class never raises the event
            // itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion CanExecute

        #region Execute

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion Execute
    }
}
