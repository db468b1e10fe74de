/*
 * Backs a string property editor with optional font selection, data-source selection and
 * binding-aware buttons. The constructor argument decides whether the font controls are shown.
 * UpdateBindingPathIcon runs on load and after each value change to show or hide the two binding
 * buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextPropertyEditor.xaml
/// </summary>
public partial class TextPropertyEditor : StringPropertyEditor
{
    /// <summary>
    /// With a null popup type the constructor leaves the font and delete controls as the markup
    /// defines them.
    /// </summary>
    public TextPropertyEditor(): this(null)
    {

    }

    public TextPropertyEditor(FontSelectionPopupType? fontSelectionPopupType)
    {
        InitializeComponent();

        if (fontSelectionPopupType != null)
        {
            // The delete button is hidden for the Default popup type and shown for any other.
            BtnDelete.Visibility = fontSelectionPopupType == FontSelectionPopupType.Default ? Visibility.Collapsed : Visibility.Visible;
            FontSelectionToggleButton.Visibility = Visibility.Visible;
            this.FontSelectionPopup.Visibility = Visibility.Visible;
            this.FontSelectionPopup.FontSelectionPopupType = fontSelectionPopupType.Value;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        UpdateBindingPathIcon();

        ValueChanged += OnValueChanged;
    }


    private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                Value = string.Empty;
            });
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                DataSourceSelectorPopup.TogglePopup((ControlInfo)BoundedObject, EditorPropertyName);
            });
    }


    private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                MainWindow.OpenDataSourceDialogForBinding(Value);
            });
    }

    private void OnUpdateValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                // Passing through string.Empty makes the second assignment differ from the current
                // value, so anything that watches for a change runs again for the same text.
                var value = this.Value;

                this.Value = string.Empty;
                this.Value = value;
            });
    }


    private void OnValueChanged(object sender, EventArgs args)
    {
        UpdateBindingPathIcon();
    }


    /// <summary>
    /// Two independent checks: the update button depends on the bound TextBlockInfo's Text, while
    /// the data-source button depends on this editor's own Value parsing as a DesignerBinding.
    /// </summary>
    private void UpdateBindingPathIcon()
    {
        if (BoundedObject is TextBlockInfo textBlock && DesignerBinding.TryParse(textBlock.Text, out _))
        {
            this.UpdateBindingPathIconButton.Visibility = Visibility.Visible;
        }
        else
        {
            this.UpdateBindingPathIconButton.Visibility = Visibility.Collapsed;
        }

        if (DesignerBinding.TryParse(Value, out _))
        {
            this.OpenDataSourceDialogButton.Visibility = Visibility.Visible;
        }
        else
        {
            this.OpenDataSourceDialogButton.Visibility = Visibility.Collapsed;
        }
    }
}
