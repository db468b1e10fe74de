/*
 * User control whose text box shows the localized resource text stored under the no-trigger key.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaktionslogik für FlowTriggerEmptyStateUserControl.xaml
    /// </summary>
    public partial class FlowTriggerEmptyStateUserControl : UserControl
    {
        public FlowTriggerEmptyStateUserControl()
        {
            InitializeComponent();
            // Has to follow InitializeComponent, which creates EmptyTextBox from the XAML.
            EmptyTextBox.Text = ResourcesHelper.GetValue("FlowStepEmptyStateUserControl_NoTriggerSet");
        }
    }
}
