/*
 * Builds this editor's XAML-declared layout when constructed; beyond InitializeComponent, the
 * code-behind defines no members, state or event handlers.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ToggleSwitchInfoOldEditor.xaml
    /// </summary>
    public partial class ToggleSwitchInfoOldEditor
    {
        
        public ToggleSwitchInfoOldEditor()
        {
            InitializeComponent();
        }
    }
}
