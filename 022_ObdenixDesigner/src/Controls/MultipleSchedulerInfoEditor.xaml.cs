/*
 * Code-behind for the multi-selection scheduler editor; its constructor loads the XAML layout.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleSchedulerInfoEditor.xaml
    /// </summary>
    public partial class MultipleSchedulerInfoEditor : MultipleControlEditorBase
    {
        public MultipleSchedulerInfoEditor()
        {
            // Builds the element tree from the markup.
            InitializeComponent();
        }
    }
}
