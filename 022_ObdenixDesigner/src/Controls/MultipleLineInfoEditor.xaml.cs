namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleLineInfoEditor.xaml
    /// </summary>
    public partial class MultipleLineInfoEditor : MultipleControlEditorBase
    {
        /// <summary>
        /// Only loads the XAML layout; multiple selection handling comes from the base class.
        /// </summary>
        public MultipleLineInfoEditor()
        {
            InitializeComponent();
        }
    }
}
