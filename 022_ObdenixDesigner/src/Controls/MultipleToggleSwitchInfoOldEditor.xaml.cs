/*
 * Creating this editor just runs InitializeComponent to load the compiled XAML layout; there is no
 * further code-behind logic.
 */
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleToggleSwitchInfoOldEditor.xaml
    /// </summary>
    public partial class MultipleToggleSwitchInfoOldEditor
    {
        public MultipleToggleSwitchInfoOldEditor()
        {
            InitializeComponent();
        }
    }
}
