/*
 * Chart editor for area series; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SfChartAreaSeriesEditor : ChartEditorBase
    {
        public SfChartAreaSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
