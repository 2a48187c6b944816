/*
 * An ICommand that forwards Execute and CanExecute to delegates given to the constructor, so view
 * models can expose commands without writing a class for each one.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace BSSDashboard
{
    class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;
        
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute
            // again on its own triggers instead of this class raising the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate, the command can always execute.
            return this.canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
