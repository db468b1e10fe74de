namespace Obdenix.Designer.Controls
{
    public partial class SfChartStackingColumnSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartStackingColumnSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
