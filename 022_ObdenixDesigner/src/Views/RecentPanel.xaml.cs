using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// The start page's list of recently used templates and files.
/// </summary>
internal partial class RecentPanel : UserControl
{
    public RecentPanel()
    {
        InitializeComponent();
    }
}
