namespace Obdenix.Designer.Controls
{
    public partial class TrendlinesInfoEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public TrendlinesInfoEditor()
        {
            InitializeComponent();
        }
    }
}
