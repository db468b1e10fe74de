namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleImageInfoEditor.xaml
    /// </summary>
    public partial class MultipleImageInfoEditor : MultipleControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; multiple selection handling comes from the base class.
        /// </summary>
        public MultipleImageInfoEditor()
        {
            InitializeComponent();
        }
    }
}
