/*
 * Code-behind for the dialog that edits conditional-formatting rules for one control. The
 * constructor wraps the control and the incoming model in a view model. Clipboard notifications
 * keep IsCopiedRuleAvailable current while the dialog is open. OK or Enter validates the view
 * model, stores the new model as JSON in BindingString and closes with a true result. Cancel
 * closes with false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls;

public partial class ConditionalFormattingDialog
{
    internal object _control;

    internal string BindingString { get; private set; }

    /// <summary>
    /// Points at the most recently constructed dialog.
    /// </summary>
    public static ConditionalFormattingDialog Current { get; private set; }

    internal ConditionalFormattingDialogViewModel ViewModel => (ConditionalFormattingDialogViewModel)DataContext;

    public ConditionalFormattingDialog(object control, ConditionalFormattingModel model)
    {
        InitializeComponent();

        Current = this;
        _control = control;
        DataContext = new ConditionalFormattingDialogViewModel(_control, model);

        ClipboardNotifier.ClipboardUpdated += OnClipboardUpdated;

        // Unsubscribes on closing so the static clipboard event stops calling into this dialog.
        Closing += (s, e) => { ClipboardNotifier.ClipboardUpdated -= OnClipboardUpdated; };
    }

    private void OnClipboardUpdated(object sender, EventArgs e)
    {
        try
        {
            // Errors while checking the clipboard are logged rather than thrown out of the event
            // handler.
            ViewModel.IsCopiedRuleAvailable = ClipboardHelper.IsConditionalFormattingRulesAvailable();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    private void OnRuleListBoxMenuButtonClick(object sender, RoutedEventArgs e)
    {
        var sendButton = sender as System.Windows.Controls.Button;

        var contextMenu = sendButton.ContextMenu;
        contextMenu.PlacementTarget = sendButton;
        contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        contextMenu.IsOpen = true;
    }

    private void ListBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        var sendButton = sender as System.Windows.Controls.ListBox;

        var contextMenu = sendButton.ContextMenu;
        contextMenu.PlacementTarget = sendButton;
        // MousePoint opens the menu at the cursor, unlike the menu button, which anchors it below
        // the button.
        contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
        contextMenu.IsOpen = true;
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        TrySaveAndClose();
    }

    private void OnCfDialogKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Focusing OK before saving moves focus out of the edited field, so a value bound on
            // lost focus is pushed before validation.
            e.Handled = true;
            OkButton.Focus();
            TrySaveAndClose();
        }
    }

    private void TrySaveAndClose()
    {
        // Invalid input leaves the dialog open and BindingString unchanged.
        if ( ViewModel.Validate() )
        {
            var s = ConditionalFormattingConverter.ToJsonRepresentation(ViewModel.CreateConditionalFormattingModel());
            BindingString = s;

            DialogResult = true;
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
