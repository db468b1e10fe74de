/*
 * Keeps a string property and a format selection box in step: the box takes Value when loaded or
 * through UpdateFormat, and each Updated event copies the box's Format back into Value.
 */
using Obdenix.Designer.Extensions;
using System.Windows;

namespace Obdenix.Designer.Controls;

public partial class FormatPropertyEditor : StringPropertyEditor
{
    public FormatPropertyEditor()
    {
        InitializeComponent();

        Loaded += OnLoaded;

        FormatSelectionBox.Updated += OnFormatSelectionBoxUpdated;
    }

    public FormatPropertyEditor(FormatSelectionTypes formatType)
        : this()
    {
        // Runs after the parameterless constructor has built and wired the box.
        FormatSelectionBox.FormatType = formatType;
    }

    public void UpdateFormat(string value)
    {
        FormatSelectionBox.Format = Value = value;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        FormatSelectionBox.Format = Value;
    }

    private void OnFormatSelectionBoxUpdated(object sender, RoutedEventArgs e)
    {
        Value = FormatSelectionBox.Format;
    }
}
