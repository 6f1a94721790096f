// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.DelegateCommand): an ICommand running a delegate.
using System;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Runs an action with the command parameter; CanExecute asks the optional predicate and is re-queried
    /// whenever WPF re-queries commands.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
