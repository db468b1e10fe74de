using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ImageMultiselectParts.xaml
    /// </summary>
    public partial class ImageMultiselectParts : UserControl
    {
        /// <summary>
        /// Plain user control holding the image fields shared by multiple selection editors.
        /// </summary>
        public ImageMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
