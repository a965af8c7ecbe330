/*
 * Adapts a parameterless Action to WPF's ICommand: Execute ignores its parameter and runs the
 * action, and CanExecute is constant true.
 */
using System;
using System.Windows.Input;

namespace Privivia.ObdeRex.Controls.Commands
{
    /// <summary>
    /// A command that runs the given action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so they fire on WPF's global
            // requery, not on any change in this command.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
