/*
 * Code-behind for a user control whose content and behaviour are defined in its markup, loaded by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaktionslogik für WebViewMultiselectParts.xaml
    /// </summary>
    public partial class WebViewMultiselectParts : UserControl
    {
        public WebViewMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
