namespace Obdenix.Designer.Controls
{
    public partial class StriplinesInfoEditor : ChartEditorBase
    {
        /// <summary>
        /// All behaviour comes from the XAML and ChartEditorBase.
        /// </summary>
        public StriplinesInfoEditor()
        {
            InitializeComponent();
        }
    }
}
