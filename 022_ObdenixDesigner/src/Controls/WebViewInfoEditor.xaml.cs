using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for WebViewInfoEditor.xaml
    /// </summary>
    public partial class WebViewInfoEditor : ControlEditorBase
    {
        /// <summary>
        /// Editor for a single web view.
        /// </summary>
        public WebViewInfoEditor()
        {
            InitializeComponent();
        }
    }
}
