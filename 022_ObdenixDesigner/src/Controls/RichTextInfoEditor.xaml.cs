/*
 * Code-behind for the rich-text property editor; its constructor loads the XAML layout over
 * ControlEditorBase.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for RichTextInfoEditor.xaml
    /// </summary>
    public partial class RichTextInfoEditor : ControlEditorBase
    {
        public RichTextInfoEditor()
        {
            InitializeComponent();
        }
    }
}
