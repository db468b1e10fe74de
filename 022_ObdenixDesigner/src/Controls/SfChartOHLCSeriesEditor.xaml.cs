namespace Obdenix.Designer.Controls
{
    public partial class SfChartOHLCSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartOHLCSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
