/*
 * Code-behind for a list trigger control with two combo boxes: one for triggering only on data
 * change, and one for the list name drawn from the ListNames dependency property. When loaded, a
 * Tag of "1" hides both combo boxes; otherwise each combo box with no selection defaults to its
 * first entry. A change of list name is passed to the enclosing FlowUserControl through
 * HandleTriggerListChange, along with the bound ListFlowTriggerInfo and the previously selected
 * name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ListFlowTriggerUserControl.xaml
    /// </summary>
    public partial class ListFlowTriggerUserControl : UserControl
    {
        public ListFlowTriggerUserControl()
        {
            InitializeComponent();
        }

        #region List property

        /// <summary>
        /// The backing store for the <see cref="ListNamesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ListNamesProperty = DependencyProperty.Register("ListNames", typeof(IDictionary<string, string>), typeof(ListFlowTriggerUserControl), new PropertyMetadata(null));
        

        /// <summary>
        /// Gets or sets the list property and returns its values.
        /// </summary>
        public IDictionary<string, string> ListNames
        {
            get { return (IDictionary<string, string>) GetValue(ListNamesProperty); }
            set { SetValue(ListNamesProperty, value); }
        }

        #endregion

        #region Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string tagString = Tag as string;
            // Only the exact string "1" hides the combo boxes; nothing in this class shows them
            // again later.
            if (tagString != null && tagString == "1")
            {
                TriggerOnlyOnDataChangeComboBox.Visibility = Visibility.Collapsed;
                ListNameComboBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The two combo boxes are defaulted separately, so one keeps its selection even if
                // the other was unselected.
                if (TriggerOnlyOnDataChangeComboBox.SelectedIndex < 0)
                {
                    TriggerOnlyOnDataChangeComboBox.SelectedIndex = 0;
                }
                if (ListNameComboBox.SelectedIndex < 0)
                {
                    ListNameComboBox.SelectedIndex = 0;
                }
            }
        }


        private void OnListNameComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means the selection was cleared, and that needs no flow update.
            if (ListNameComboBox.SelectedIndex > -1)
            {
                // If no FlowUserControl parent is found, the change is ignored.
                var flow = this.GetParent<FlowUserControl>();
                if (flow != null)
                {
                    // handle the change of the list name of the list trigger (in case the trigger gets switched, directly upon selecting)
                    if (DataContext is ListFlowTriggerInfo triggerInfo)
                    {
                        // The handler reacts only when an earlier selection was removed and
                        // exactly one pair was added whose Value equals triggerInfo.Name. For
                        // example, moving from "A" to "B" while Name is "B" qualifies, but a first
                        // selection with nothing removed does not.
                        if (e.RemovedItems.Count > 0 && e.AddedItems.Count == 1 && e.AddedItems[0] is KeyValuePair<string, string> addedKVP && addedKVP.Value != null && addedKVP.Value == triggerInfo.Name)
                        {
                            // The old name stays null if the removed item is not a string pair,
                            // has a null Value, or equals the current Name, so the flow never
                            // receives the new name twice.
                            var oldListNameToHandle = (string)null;
                            if (e.RemovedItems[0] is KeyValuePair<string, string> removedKVP && removedKVP.Value != null && removedKVP.Value != triggerInfo.Name)
                            {
                                oldListNameToHandle = removedKVP.Value;
                            }
                            flow.HandleTriggerListChange(triggerInfo, oldListNameToHandle);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
