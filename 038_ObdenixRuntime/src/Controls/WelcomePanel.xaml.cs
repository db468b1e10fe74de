/*
 * Code-behind that only loads the WelcomePanel markup.
 */
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public partial class WelcomePanel : UserControl
    {
        public WelcomePanel()
        {
            InitializeComponent();
        }
    }
}
