/*
 * Code-behind with no logic of its own; the control is defined entirely by its markup.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for GoogleDocsMultiselectParts.xaml
    /// </summary>
    public partial class GoogleDocsMultiselectParts : UserControl
    {
        public GoogleDocsMultiselectParts()
        {
            // Builds the visual tree declared in the XAML.
            InitializeComponent();
        }
    }
}
