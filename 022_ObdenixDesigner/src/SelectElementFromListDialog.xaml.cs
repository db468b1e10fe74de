/*
 * A modal picker that lists caller-supplied entries and reports which one the user chose. Callers
 * add key, caption and payload entries, then PopupDialog binds them to the list box and shows the
 * window. OK or a double-click copies the selected entry's key and payload into the result
 * properties and closes with true. Cancel closes with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class SelectElementFromListDialog : ObdenixWindow
{
    private class DialogEntry
    {
        public DialogEntry(string key, string caption, object payload)
        {
            Key = key;
            Caption = caption;
            Payload = payload;
        }

        public string Key { get; }
        public string Caption { get; }
        public object? Payload { get; }

        /// <summary>
        /// The list box displays each entry through ToString, so the caption is what the user sees.
        /// </summary>
        public override string ToString()
        {
            return Caption;
        }
    }

    /// <summary>
    /// Bound as ItemsSource only inside PopupDialog, so every AddEntry call must come before it.
    /// </summary>
    readonly List<DialogEntry> _entries = new();

    /// <summary>
    /// Set only by a successful OK, so it stays null after Cancel.
    /// </summary>
    internal object? ResultPayload { get; private set; }

    internal string? ResultKey { get; private set; }

    internal SelectElementFromListDialog()
    {
        InitializeComponent();
    }

    public void AddEntry(string key, string caption, object? payload)
    {
        var entry = new DialogEntry(key, caption, payload);
        _entries.Add(entry);
    }

    public bool PopupDialog()
    {
        MainListBox.ItemsSource = _entries;
        // The handlers set DialogResult, which closes the window and makes ShowDialog return that
        // value.
        return ShowDialog()!.Value;
    }

    private void OnOKButtonClick(object? sender, RoutedEventArgs? e)
    {
        this.TryRun(() =>
        {
            var entry = MainListBox.SelectedItem;
            // With nothing selected, the dialog stays open and shows an error instead of closing.
            if (entry == null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing"));
            }
            else
            {
                ResultKey = ((DialogEntry)entry).Key;
                ResultPayload = ((DialogEntry)entry).Payload;
                DialogResult = true;
            }
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs? e)
    {
        DialogResult = false;
    }

    private void MainListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-clicking reuses the OK path, including the no-selection error.
        OnOKButtonClick(null, null);
    }
}
