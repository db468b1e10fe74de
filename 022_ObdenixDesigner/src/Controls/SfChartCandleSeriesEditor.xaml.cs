/*
 * Chart editor for candle series; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SfChartCandleSeriesEditor : ChartEditorBase
    {
        public SfChartCandleSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
