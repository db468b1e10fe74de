using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleVideoInfoEditor.xaml
    /// </summary>
    public partial class MultipleVideoInfoEditor
    {
        /// <summary>
        /// Editor for a multiple selection of videos.
        /// </summary>
        public MultipleVideoInfoEditor()
        {
            InitializeComponent();
        }
    }
}
