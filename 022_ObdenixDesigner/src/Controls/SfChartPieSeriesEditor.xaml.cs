namespace Obdenix.Designer.Controls
{
    public partial class SfChartPieSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartPieSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
