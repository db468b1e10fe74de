/*
 * Chart editor for area range column series; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SfChartAreaRangeColumnSeriesEditor : ChartEditorBase
    {
        public SfChartAreaRangeColumnSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
