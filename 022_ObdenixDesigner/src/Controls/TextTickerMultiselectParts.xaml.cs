/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextTickerMultiselectParts.xaml
/// </summary>
public partial class TextTickerMultiselectParts : UserControl
{
    public TextTickerMultiselectParts()
    {
        InitializeComponent();
    }
}
