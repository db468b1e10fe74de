namespace Obdenix.Designer.Controls
{
    public partial class SfChartScatterSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartScatterSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
