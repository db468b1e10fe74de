using System;
using System.Windows.Input;

namespace Obdenix.Designer.ViewModels;

/// <summary>
/// A command over an action whose availability is fixed when it is created (the start page's
/// template cards use it for their Apply command).
/// </summary>
public class CommandHandler : ICommand
{
    private readonly Action<object> _action;
    private readonly bool _canExecute;

    public CommandHandler(Action<object> action, bool canExecute)
    {
        _action = action;
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object parameter) => _canExecute;

    public void Execute(object parameter) => _action(parameter);
}
