using System;
using System.Windows.Input;

namespace CPLink.ViewModel
{
    /// <summary>
    /// A command that is always enabled and runs the given action.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action execute;

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute();
        }
    }
}
