/*
 * Shows or hides the drag-and-drop section of a tile view editor, depending on what the tile
 * view's Source binds to. On load, the handler subscribes to the TileView2Info's PropertyChanged
 * and applies the rule once to the current source; later changes to Source apply it again. The
 * section is visible only when the binding resolved from Source has an ObdenixListElementInfo as
 * its source, and is collapsed otherwise. An empty source or a null binding leaves the visibility
 * unchanged.
 */
using System.ComponentModel;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TileViewInfoEditor.xaml
/// </summary>
public partial class TileViewInfoEditor : ControlEditorBase
{
    public TileViewInfoEditor()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reacts only to Source; other property names, or a DataContext that is not a TileView2Info,
    /// change nothing.
    /// </summary>
    private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (DataContext is TileView2Info tileviewInfo)
        {
            if (e.PropertyName == "Source")
            {
                var source = tileviewInfo.Source;
                if (!string.IsNullOrEmpty(source))
                {
                    Binding binding = BindingHelper.GetBinding(source);
                    if (binding != null)
                    {
                        // Exact type match, so a subclass of ObdenixListElementInfo counts as any
                        // other source and collapses the section.
                        if (binding.Source.GetType() == typeof(ObdenixListElementInfo))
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
    }
    private void TileViewInfoEditor_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is TileView2Info tileviewInfo)
        {
            tileviewInfo.PropertyChanged += OnSourcePropertyChanged;

            // Applies the same visibility rule as OnSourcePropertyChanged, so the section matches
            // a source that was set before loading.
            var source = tileviewInfo.Source;
            if (!string.IsNullOrEmpty(source))
            {
                Binding binding = BindingHelper.GetBinding(source);
                if (binding != null)
                {
                    if (binding.Source.GetType() == typeof(ObdenixListElementInfo))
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
}
