/*
 * Edits a RichTextPropertyInfo by opening a dialog seeded with the current RTF text and, when the
 * dialog returns true, storing the dialog's rich-text property as the new value.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for RichTextEditor.xaml
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal partial class RichTextEditor : PropertyEditor<RichTextPropertyInfo>
{
    public RichTextEditor()
    {
        InitializeComponent();
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            // Value.RTFText is read without a null check, so Value must be set before this button
            // is used.
            var dialog = new EditRichTextDialog(Value.RTFText) { Owner = MainWindow.Current };
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                Value = dialog.RichTextProperty;
            }
        });
    }
}
