namespace Obdenix.Designer.Controls
{
    public partial class SfChartStackingBar100SeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartStackingBar100SeriesEditor()
        {
            InitializeComponent();
        }
    }
}
