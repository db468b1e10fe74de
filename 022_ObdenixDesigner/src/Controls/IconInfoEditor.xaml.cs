namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for IconInfoEditor.xaml
    /// </summary>
    public partial class IconInfoEditor : ControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; icon settings are bound in markup.
        /// </summary>
        public IconInfoEditor()
        {
            InitializeComponent();
        }
    }
}
