namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for LineInfoEditor.xaml
    /// </summary>
    public partial class LineInfoEditor : ControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; line settings are bound in markup.
        /// </summary>
        public LineInfoEditor()
        {
            InitializeComponent();
        }
    }
}
