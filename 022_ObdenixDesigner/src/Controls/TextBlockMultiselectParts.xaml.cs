using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextBlockMultiselectParts.xaml
/// </summary>
public partial class TextBlockMultiselectParts : UserControl
{
    /// <summary>
    /// Shared markup part used by the text label editors.
    /// </summary>
    public TextBlockMultiselectParts()
    {
        InitializeComponent();
    }
}
