/*
 * Code-behind for a user control whose content and behaviour are defined entirely in its markup,
 * which InitializeComponent loads in the constructor.
 */
using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for WebWidgetViewMultiselectParts.xaml
    /// </summary>
    public partial class WebWidgetViewMultiselectParts : UserControl
    {
        public WebWidgetViewMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
