namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for GoogleDocsInfoEditor.xaml
    /// </summary>
    public partial class GoogleDocsInfoEditor : ControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; embedded document settings are bound in markup.
        /// </summary>
        public GoogleDocsInfoEditor()
        {
            InitializeComponent();
        }
    }
}
