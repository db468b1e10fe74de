namespace Obdenix.Designer.Controls
{
    public partial class SfChartColumnSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartColumnSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
