/*
 * Lets the user edit RTF text; the Save handler reads it back into RichTextProperty and ends with
 * a true dialog result.
 */
using System.Diagnostics.CodeAnalysis;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views.Controls;

/// <summary>
/// Interaction logic for EditRichTextDialog.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class EditRichTextDialog
{
    internal RichTextPropertyInfo RichTextProperty { get; private set; }

    public EditRichTextDialog(string content)
    {
        InitializeComponent();
        if (!content.IsNullOrEmpty())
        {
            RichTextBox.SetRTF(content);
        }
    }

    private async void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var result = await RichTextBox.GetRTF();
        RichTextProperty = new RichTextPropertyInfo { RTFText = result };
        // This is set only after the awaited read, so a caller that sees true finds
        // RichTextProperty already filled.
        DialogResult = true;
    }
}
