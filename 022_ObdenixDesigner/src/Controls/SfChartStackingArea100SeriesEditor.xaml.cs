namespace Obdenix.Designer.Controls
{
    public partial class SfChartStackingArea100SeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartStackingArea100SeriesEditor()
        {
            InitializeComponent();
        }
    }
}
