/*
 * Code-behind for a schedule trigger control that exposes a TimeElementNames dictionary dependency
 * property for binding. When loaded, it collapses the schedule box if Tag is the string "1".
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class ScheduleFlowTriggerUserControl : UserControl
    {
        public ScheduleFlowTriggerUserControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string tagString = Tag as string;
            // The box is only ever collapsed here, so changing Tag after load does not show it
            // again.
            if (tagString != null && tagString == "1")
            {
                ScheduleBox.Visibility = Visibility.Collapsed;
            }
        }

        #region Time element names property

        /// <summary>
        /// The backing store for the <see cref="TimeElementNamesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeElementNamesProperty = DependencyProperty.Register("TimeElementNames", typeof(IDictionary<string, string>), typeof(ScheduleFlowTriggerUserControl), new PropertyMetadata(null));



        /// <summary>
        /// Gets or sets the time element names.
        /// </summary>
        public IDictionary<string, string> TimeElementNames
        {
            // This returns null until a dictionary is set or bound, because the registered default
            // is null.
            get { return (IDictionary<string, string>) GetValue(TimeElementNamesProperty); }
            set { SetValue(TimeElementNamesProperty, value); }
        }

        #endregion
    }
}
