using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for VideoMultiselectParts.xaml
    /// </summary>
    public partial class VideoMultiselectParts : UserControl
    {
        /// <summary>
        /// Shared video fields.
        /// </summary>
        public VideoMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
