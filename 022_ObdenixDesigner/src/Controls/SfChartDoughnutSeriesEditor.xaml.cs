namespace Obdenix.Designer.Controls
{
    public partial class SfChartDoughnutSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartDoughnutSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
