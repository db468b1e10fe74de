/*
 * Code-behind for the chart property editor, derived from ControlEditorBase. Its constructor loads
 * the XAML layout that defines the panel.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using LineSeries = Syncfusion.UI.Xaml.Charts.LineSeries;
using Obdenix.Controls;
using System.Windows.Media.TextFormatting;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for SfChartInfoEditor.xaml
    /// </summary>
    public partial class SfChartInfoEditor : ControlEditorBase
    {

        public SfChartInfoEditor()
        {
            // Builds the element tree from the markup.
            InitializeComponent();
        }
    }
}
