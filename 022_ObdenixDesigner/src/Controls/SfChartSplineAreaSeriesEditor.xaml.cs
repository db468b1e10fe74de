namespace Obdenix.Designer.Controls
{
    public partial class SfChartSplineAreaSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartSplineAreaSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
