/*
 * Code-behind for the single-selection web widget view editor; its behaviour comes from
 * ControlEditorBase and the markup loaded by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for WebWidgetViewInfoEditor.xaml
    /// </summary>
    public partial class WebWidgetViewInfoEditor : ControlEditorBase
    {
        public WebWidgetViewInfoEditor()
        {
            InitializeComponent();
        }
    }
}
