/*
 * Derives from MultipleControlEditorBase and only loads its XAML layout on construction, adding
 * nothing else to that base class.
 */
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleWebViewInfoEditor.xaml
    /// </summary>
    public partial class MultipleWebViewInfoEditor : MultipleControlEditorBase
    {
        public MultipleWebViewInfoEditor()
        {
            InitializeComponent();
        }
    }
}
