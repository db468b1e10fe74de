/*
 * Edits a string of image entries separated by '|'. The grid shows how many are selected, one
 * button opens a selection dialog seeded with the current string, and another stores an empty
 * string. Only a confirmed dialog writes its Value back.
 */
using System;
using System.Windows;

namespace Obdenix.Designer.Controls;

public partial class PhotoFrameSourcePropertyEditor : StringPropertyEditor, IPropertyEditorValueTextReplacement
{
    public string ValueText
    {
        get
        {
            var valueText = "n/a";

            try
            {
                if (Value.IsNullOrWhiteSpace())
                {
                    valueText = "Click button...";
                }
                else
                {
                    // Empty entries are dropped, so "a|b||c" counts 3 and shows "3 images
                    // selected". A single entry also uses the plural wording.
                    valueText = $"{Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Length} images selected";
                }
            }
            catch
            {
                // Nothing to do => n/a
            }

            return valueText;
        }
    }

    public PhotoFrameSourcePropertyEditor()
    {
        InitializeComponent();
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            Value = string.Empty;
        });
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            SelectPhotoFrameImagesDialog selectDialog = new SelectPhotoFrameImagesDialog(Value)
            {
                Owner = MainWindow.Current
            };

            if (selectDialog.ShowDialog().GetValueOrDefault())
            {
                Value = selectDialog.Value;
            }
        });
    }
}
