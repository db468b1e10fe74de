namespace Obdenix.Designer.Controls
{
    public partial class SfChartLineSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartLineSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
