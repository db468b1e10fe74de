namespace Obdenix.Designer.Controls
{
    public partial class SfChartFunnelSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartFunnelSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
