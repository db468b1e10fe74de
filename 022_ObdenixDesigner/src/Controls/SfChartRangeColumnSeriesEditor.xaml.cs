namespace Obdenix.Designer.Controls
{
    public partial class SfChartRangeColumnSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartRangeColumnSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
