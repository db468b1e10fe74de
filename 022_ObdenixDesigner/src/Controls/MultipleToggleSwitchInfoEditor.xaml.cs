/*
 * Builds the XAML-defined visual tree on construction; the code-behind holds no state and handles
 * no events.
 */
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleToggleSwitchInfoEditor.xaml
    /// </summary>
    public partial class MultipleToggleSwitchInfoEditor
    {
        public MultipleToggleSwitchInfoEditor()
        {
            InitializeComponent();
        }
    }
}
