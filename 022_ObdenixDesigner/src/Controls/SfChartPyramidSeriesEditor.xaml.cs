namespace Obdenix.Designer.Controls
{
    public partial class SfChartPyramidSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartPyramidSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
