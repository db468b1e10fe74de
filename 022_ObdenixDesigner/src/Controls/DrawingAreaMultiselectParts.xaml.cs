/*
 * Gives the drawing area's multiselect editor parts a fixed list of color choices. Each choice
 * pairs a color tag with localized display text looked up from resources by key. The list is built
 * once in the constructor, after the markup has loaded. The control raises property-change
 * notifications through a public helper.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// One color choice: Tag holds a hex color string or a color name, and DisplayText holds the label
/// the user sees.
/// </summary>
public class DrawingAreaColorOption
{
    public DrawingAreaColorOption()
    {
    }

    public string Tag { get; set; }

    public string DisplayText { get; set; }
}

public partial class DrawingAreaMultiselectParts : UserControl, INotifyPropertyChanged
{
    public DrawingAreaMultiselectParts()
    {
        InitializeComponent();

        Colors = new ObservableCollection<DrawingAreaColorOption>()
        {
            new() { Tag = "#201F1F", DisplayText = ResourcesHelper.GetValue("DrawingAreaMultiselectParts_Black") },
            new() { Tag = "#EDEBEB", DisplayText = ResourcesHelper.GetValue("DrawingAreaMultiselectParts_White") },
            new() { Tag = "Red", DisplayText = ResourcesHelper.GetValue("DrawingAreaMultiselectParts_Red") },
            new() { Tag = "Green", DisplayText = ResourcesHelper.GetValue("DrawingAreaMultiselectParts_Green") },
            new() { Tag = "Blue", DisplayText = ResourcesHelper.GetValue("DrawingAreaMultiselectParts_Blue") },
            new() { Tag = "Orange", DisplayText = ResourcesHelper.GetValue("DrawingAreaMultiselectParts_Orange") }
        };
    }

    public ObservableCollection<DrawingAreaColorOption> Colors { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
