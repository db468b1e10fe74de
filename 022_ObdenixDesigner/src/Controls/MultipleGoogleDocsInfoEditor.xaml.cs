namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleGoogleDocsInfoEditor.xaml
    /// </summary>
    public partial class MultipleGoogleDocsInfoEditor : MultipleControlEditorBase
    {
        /// <summary>
        /// Builds the editor by loading its XAML; this class adds no logic of its own.
        /// </summary>
        public MultipleGoogleDocsInfoEditor()
        {
            InitializeComponent();
        }
    }
}
