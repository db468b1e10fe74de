/*
 * Creates the toggle-switch editor from its XAML definition; the constructor is the only member in
 * this code-behind.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ToggleSwitchInfoEditor.xaml
    /// </summary>
    public partial class ToggleSwitchInfoEditor
    {
        public ToggleSwitchInfoEditor()
        {
            InitializeComponent();
        }
    }
}
