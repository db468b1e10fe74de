/*
 * User control whose text box shows the localized resource text stored under the no-step key.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaktionslogik für FlowStepEmptyStateUserControl.xaml
    /// </summary>
    public partial class FlowStepEmptyStateUserControl : UserControl
    {
        public FlowStepEmptyStateUserControl()
        {
            InitializeComponent();
            // Has to follow InitializeComponent, which creates EmptyTextBox from the XAML.
            EmptyTextBox.Text = ResourcesHelper.GetValue("FlowStepEmptyStateUserControl_NoStepSet");
        }
    }
}
