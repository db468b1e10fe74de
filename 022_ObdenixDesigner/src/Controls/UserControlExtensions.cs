using System;
using System.Windows;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The property editors' counterpart of <see cref="WindowExtensions.TryRunWithDispatcher(Window, Action)"/>:
    /// runs a handler on the editor's UI thread and shows an error in a message box owned by the
    /// editor's window instead of letting it escape.
    /// </summary>
    internal static class UserControlExtensions
    {
        public static void TryRunWithDispatcher(this System.Windows.Controls.UserControl value, Action action)
        {
            value?.Dispatcher?.Invoke(() => value.TryRun(action, e => MessageBoxHelper.ShowError(Window.GetWindow(value), e)));
        }
    }
}
