/*
 * Chart editor for bubble series; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SfChartBubbleSeriesEditor : ChartEditorBase
    {
        public SfChartBubbleSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
