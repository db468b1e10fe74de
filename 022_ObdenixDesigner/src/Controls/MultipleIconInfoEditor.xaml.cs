namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleIconInfoEditor.xaml
    /// </summary>
    public partial class MultipleIconInfoEditor : MultipleControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; multiple selection handling comes from the base class.
        /// </summary>
        public MultipleIconInfoEditor()
        {
            InitializeComponent();
        }
    }
}
