/*
 * Chart editor for bar series; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SfChartBarSeriesEditor : ChartEditorBase
    {
        public SfChartBarSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
