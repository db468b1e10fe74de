namespace Obdenix.Designer.Controls
{
    public partial class SfChartStepAreaSeriesEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public SfChartStepAreaSeriesEditor()
        {
            InitializeComponent();
        }
    }
}
