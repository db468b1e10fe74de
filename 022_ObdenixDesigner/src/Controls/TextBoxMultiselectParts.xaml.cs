using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextBoxMultiselectParts.xaml
/// </summary>
public partial class TextBoxMultiselectParts : UserControl
{
    /// <summary>
    /// Shared markup part used by the input box editors.
    /// </summary>
    public TextBoxMultiselectParts()
    {
        InitializeComponent();
    }
}
