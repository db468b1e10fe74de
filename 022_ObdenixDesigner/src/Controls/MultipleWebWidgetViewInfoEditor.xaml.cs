/*
 * Code-behind for the multiple-selection web widget view editor; its behaviour comes from
 * MultipleControlEditorBase and the markup loaded by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleWebWidgetViewInfoEditor.xaml
    /// </summary>
    public partial class MultipleWebWidgetViewInfoEditor : MultipleControlEditorBase
    {
        public MultipleWebWidgetViewInfoEditor()
        {
            InitializeComponent();
        }
    }
}
