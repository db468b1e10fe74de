/*
 * UserControl code-behind that only loads its XAML-defined content; no other logic lives here.
 */
using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class ButtonMultiselectParts : UserControl
    {
        public ButtonMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
