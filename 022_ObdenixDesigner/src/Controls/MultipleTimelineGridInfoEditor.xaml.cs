/*
 * Constructs the XAML-declared view in its constructor; this code-behind adds no fields, handlers
 * or other logic of its own.
 */
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleTimelineGridInfoEditor.xaml
    /// </summary>
    public partial class MultipleTimelineGridInfoEditor
    {
        public MultipleTimelineGridInfoEditor()
        {
            InitializeComponent();
        }
    }
}
