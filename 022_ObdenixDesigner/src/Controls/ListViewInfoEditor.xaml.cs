/*
 * Shows or hides the drag-and-drop options in a list view editor, depending on what the edited
 * ListView2Info's Source resolves to. On load, it subscribes to the data context's property
 * changes and applies the rule once. After that, each Source change applies it again.
 */
using System.Windows;
using System.ComponentModel;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public partial class ListViewInfoEditor : ControlEditorBase
{
    public ListViewInfoEditor()
    {
        InitializeComponent();
    }

    private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Ignores changes to other properties and any data context that is not a ListView2Info.
        if (DataContext is ListView2Info listView2Info && e.PropertyName == nameof(listView2Info.Source))
        {
            SetDragAndDropSelectionVisibility(listView2Info.Source);
        }
    }

    private void ListViewInfoEditor_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is ListView2Info info)
        {
            // Subscribing here keeps later Source edits in step with the panel.
            info.PropertyChanged += OnSourcePropertyChanged;
            SetDragAndDropSelectionVisibility(info.Source);
        }
    }

    /// <summary>
    /// Shows drag-and-drop options only when Source resolves to a binding whose source is exactly
    /// ObdenixListElementInfo; subclasses do not count.
    /// </summary>
    private void SetDragAndDropSelectionVisibility(string value)
    {
        // If this check fails, or the resolved info lacks a binding or a source, the visibility
        // keeps its previous value.
        if (value.IsNotNullOrEmpty())
        {
            var bindingInfo = BindingHelper.GetBindingInfo(value);
            if (bindingInfo.Binding != null && bindingInfo.Source != null)
            {
                if (bindingInfo.Source.GetType() == typeof(ObdenixListElementInfo))
                {
                    DragAndDropSelection.Visibility = Visibility.Visible;
                }
                else
                {
                    DragAndDropSelection.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
