namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ImageInfoEditor.xaml
    /// </summary>
    public partial class ImageInfoEditor : ControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; image settings are bound in markup.
        /// </summary>
        public ImageInfoEditor()
        {
            InitializeComponent();
        }
    }
}
