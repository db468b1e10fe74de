/*
 * A user control whose code-behind only loads its XAML-defined layout; all visuals and bindings
 * come from the markup.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Obdenix.Designer.UI.Tabs
{
    /// <summary>
    /// Interaktionslogik für TabStripControl.xaml
    /// </summary>
    public partial class TabStripControl : UserControl
    {
        public TabStripControl()
        {
            // Builds the elements declared in XAML, so any code touching them must run after this
            // call.
            InitializeComponent();
        }
    }
}
