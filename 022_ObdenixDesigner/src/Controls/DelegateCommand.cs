/*
 * Wraps a single delegate as a WPF ICommand so a binding runs the supplied action with its command
 * parameter; CanExecute is fixed at true.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;

namespace Obdenix.Designer.Controls
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        Action<object> _execute;
        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        /// <summary>
        /// Tells bound controls to re-query CanExecute; with no subscribers the null-conditional
        /// invoke does nothing.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
