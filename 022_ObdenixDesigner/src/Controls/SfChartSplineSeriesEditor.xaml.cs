namespace Obdenix.Designer.Controls
{
    public partial class SfChartSplineSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartSplineSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
