/*
 * Code-behind whose constructor only loads the XAML-defined layout through InitializeComponent; it
 * adds nothing else.
 */
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleTimePickerInfoEditor.xaml
    /// </summary>
    public partial class MultipleTimePickerInfoEditor
    {
        public MultipleTimePickerInfoEditor()
        {
            InitializeComponent();
        }
    }
}
