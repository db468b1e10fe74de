namespace Obdenix.Designer.Controls
{
    public partial class SfChartColumn100SeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartColumn100SeriesEditor()
        {
            InitializeComponent();
        }
    }
}
