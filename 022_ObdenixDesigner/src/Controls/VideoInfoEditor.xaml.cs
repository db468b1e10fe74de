using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for VideoInfoEditor.xaml
    /// </summary>
    public partial class VideoInfoEditor
    {
        /// <summary>
        /// Editor for a single video.
        /// </summary>
        public VideoInfoEditor()
        {
            InitializeComponent();
        }
    }
}
