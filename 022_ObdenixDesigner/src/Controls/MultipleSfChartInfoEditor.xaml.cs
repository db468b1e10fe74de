/*
 * Code-behind for the chart editor panel used with a multiple selection. Its constructor loads the
 * XAML layout on top of MultipleControlEditorBase.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleSfChartInfoEditor.xaml
    /// </summary>
    public partial class MultipleSfChartInfoEditor : MultipleControlEditorBase
    {
        public MultipleSfChartInfoEditor()
        {
            // Builds the element tree from the markup.
            InitializeComponent();
        }
    }
}
