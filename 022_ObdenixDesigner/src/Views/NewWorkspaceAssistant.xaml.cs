using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// The start page's "new workspace" part: the list of workspace templates to start from.
/// </summary>
internal partial class NewWorkspaceAssistant : UserControl
{
    public NewWorkspaceAssistant()
    {
        InitializeComponent();
    }
}
