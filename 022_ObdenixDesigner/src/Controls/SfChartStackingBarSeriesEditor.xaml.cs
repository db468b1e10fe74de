namespace Obdenix.Designer.Controls
{
    public partial class SfChartStackingBarSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartStackingBarSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
