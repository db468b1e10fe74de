/*
 * A UserControl whose code-behind just initializes the XAML-declared content; it keeps no state
 * and handles no events.
 */
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for TimePickerMultiselectParts.xaml
    /// </summary>
    public partial class TimePickerMultiselectParts : UserControl
    {
        public TimePickerMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
