/*
 * When loaded, the interval box is hidden if the control's Tag is the string "1"; any other Tag,
 * including null, leaves it visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class PeriodicFlowTriggerUserControl : UserControl
    {
        public PeriodicFlowTriggerUserControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string tagString = Tag as string;
            if (tagString != null && tagString == "1")
            {
                IntervalBox.Visibility = Visibility.Collapsed;
            }
        }
    }
}
