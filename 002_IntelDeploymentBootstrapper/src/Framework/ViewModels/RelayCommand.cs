/*
 * Wraps an Action as an ICommand: Execute calls the action and ignores its parameter, and
 * CanExecute is always true, so CanExecuteChanged never fires and its add and remove keep no
 * handlers.
 */
using System;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// A command that runs an action; it can always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action action;

        public RelayCommand(Action action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            action();
        }
    }
}
