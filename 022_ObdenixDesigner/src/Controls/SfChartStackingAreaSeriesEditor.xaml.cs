namespace Obdenix.Designer.Controls
{
    public partial class SfChartStackingAreaSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartStackingAreaSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
