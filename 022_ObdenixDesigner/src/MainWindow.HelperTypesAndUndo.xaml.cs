/*
 * Supplies small helper types for the main window, plus undo and redo command handlers. The
 * handlers raise view-model events and take their enabled state from UndoBlock. The file also
 * shows errors on the UI thread and replaces one segment of a slash-separated path.
 */
global using System.Management;
global using System.Security.Cryptography;
using ERPConnect;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Utility;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;
using Syncfusion.Windows.Edit;
using Syncfusion.Windows.Shared;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ActiproSoftware.Text;
using Keys = System.Windows.Forms.Keys;


namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : ObdenixWindow
{

    private class ThemeItem
    {
        public string Name { get; set; }
        public string IconKey { get; set; }

        /// <summary>
        /// Returning Name lets a list or combo box that shows items by their string form display
        /// the theme's name.
        /// </summary>
        public override string ToString() => Name;
    }

    internal sealed record FixLoopResult(string Path, string FinalErrorsJson);

    private class CreateWithAIExample
    {
        public int Number { get; set; }
        public string Title { get; set; }
        public string Prompt { get; set; }
        public BitmapImage Image { get; set; }
    }

    private bool EnsureAiConsent()
    {
        return AIConsentHelper.ConfirmConsent(this);
    }

    #region UI-Events

    // Undo button
    private void OnCommandBindingUndoExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        // When no handler is subscribed, the null-conditional call does nothing.
        ViewModel.UndoCommandExecuted?.Invoke(this, EventArgs.Empty);
    }

    private void OnCommandBindingUndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // The Undo command's enabled state follows UndoBlock, so WPF disables the button whenever
        // nothing can be undone.
        e.CanExecute = UndoBlock.CanUndo;
    }

    // Redo button
    private void OnCommandBindingRedoExecuted(object sender, ExecutedRoutedEventArgs e)
    {
           
        ViewModel.RedoCommandExecuted?.Invoke(this, EventArgs.Empty);
    }

    private void OnCommandBindingRedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = UndoBlock.CanRedo;
    }

    private void LogToDebugWindow(string message, Exception exception )
    {
        // BeginInvoke queues the message box on the window's dispatcher and returns at once, so
        // callers on any thread do not wait for the dialog.
        Dispatcher.BeginInvoke(() =>
            { MessageBoxHelper.ShowError(Current, ExceptionHelper.Format(message, exception)); });
    }

    #endregion

    /// <summary>
    /// The separator is '/' if the path contains one, otherwise '\'. level counts segments from the
    /// end, so "a/b/c" with "x" at level 2 gives "a/x/c". A level below 1 or above the segment
    /// count throws an index error.
    /// </summary>
    internal static string RenameElementName(string path, string newValue, int level = 1)
    {
        char separator = path.Contains("/") ? '/' : '\\';
        // Split the path into parts
        string[] parts = path.Split(separator);

        // Set the nth part
        parts[^level] = newValue;

        // Combine the parts back into a path
        return string.Join(separator.ToString(), parts);
    }
}
