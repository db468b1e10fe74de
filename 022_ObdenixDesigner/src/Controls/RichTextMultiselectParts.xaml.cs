/*
 * Code-behind for the rich-text panel used in multi-selection, a plain UserControl whose
 * constructor loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for RichTextMultiselectParts.xaml
    /// </summary>
    public partial class RichTextMultiselectParts : UserControl
    {
        public RichTextMultiselectParts()
        {
            // Builds the element tree from the markup.
            InitializeComponent();
        }
    }
}
