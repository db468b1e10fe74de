/*
 * Tree view whose item actions all surface through one ItemActionInvoked event, raised either via
 * ActionCommand from item templates or by Enter or Space on the selected node. Both paths go
 * through RaiseItemAction, which ignores anything that is not a DataDebuggerTreeViewNodeItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Controls.DataDebugger;

public class DataDebuggerTreeView : TreeView
{
    public DataDebuggerTreeView()
    {
        ActionCommand = new ActionRelayCommand(RaiseItemAction);
    }

    public ICommand ActionCommand { get; }

    public event EventHandler<DataDebuggerTreeViewItemActionEventArgs>? ItemActionInvoked;

    /// <summary>
    /// Generated item containers are DataDebuggerTreeViewItem instances rather than plain
    /// TreeViewItem.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {
        return new DataDebuggerTreeViewItem();
    }

    /// <summary>
    /// Base handling runs first, and keys it already handled are left alone. Enter and Space raise
    /// the action only for a selected node whose ActionIconName is not blank.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled)
        {
            return;
        }

        if (e.Key != Key.Enter && e.Key != Key.Space)
        {
            return;
        }

        if (SelectedItem is DataDebuggerTreeViewNodeItem node && !string.IsNullOrWhiteSpace(node.ActionIconName))
        {
            RaiseItemAction(node);
            e.Handled = true;
        }
    }

    private void RaiseItemAction(object parameter)
    {
        if (parameter is not DataDebuggerTreeViewNodeItem node)
        {
            return;
        }

        ItemActionInvoked?.Invoke(this, new DataDebuggerTreeViewItemActionEventArgs(node));
    }

    /// <summary>
    /// Command that can always execute; CanExecuteChanged has empty accessors because availability
    /// never changes.
    /// </summary>
    private sealed class ActionRelayCommand : ICommand
    {
        private readonly Action<object?> _execute;

        public ActionRelayCommand(Action<object?> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute(parameter);

        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}

public class DataDebuggerTreeViewItemActionEventArgs : EventArgs
{
    public DataDebuggerTreeViewItemActionEventArgs(DataDebuggerTreeViewNodeItem node)
    {
        Node = node;
    }

    public DataDebuggerTreeViewNodeItem Node { get; }
}
