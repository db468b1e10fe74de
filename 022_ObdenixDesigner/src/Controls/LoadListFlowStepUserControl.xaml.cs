using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class LoadListFlowStepUserControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LoadListFlowStepUserControl class.
        /// </summary>
        public LoadListFlowStepUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Dependency properties

        #region Show continuation panel property

        /// <summary>
        /// The backing store for the <see cref="ShowContinuationPanelProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowContinuationPanelProperty = DependencyProperty.Register("ShowContinuationPanel", typeof(bool), typeof(LoadListFlowStepUserControl), new PropertyMetadata(true, OnShowContinuationPanelPropertyChanged));



        /// <summary>
        /// Gets or sets a value indicating whether the continuation panel should be shown.
        /// </summary>
        public bool ShowContinuationPanel
        {
            get { return (bool) GetValue(ShowContinuationPanelProperty); }
            set { SetValue(ShowContinuationPanelProperty, value); }
        }



        /// <summary>
        /// Called when the value of the <see cref="ShowContinuationPanelProperty"/> dependency property changed.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> on which the property changed.</param>
        /// <param name="e">Provides information about the property change.</param>
        private static void OnShowContinuationPanelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LoadListFlowStepUserControl)?.OnShowContinuationPanel((bool) e.OldValue, (bool) e.NewValue);
        }



        /// <summary>
        /// Called when the value of the <see cref="ShowContinuationPanelProperty"/> dependency property changed.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        protected virtual void OnShowContinuationPanel(bool oldValue, bool newValue)
        {
            // A non-null Tag that is not a string, or the string "1", leaves the panel untouched.
            // Only a null Tag or a string other than "1" lets the property drive visibility, so
            // reduced mode keeps the panel collapsed.
            if (Tag != null)
            {
                string tagString = Tag as string;
                if (tagString == null || tagString == "1")
                {
                    return;
                }
            }
            
            // Collapsed rather than Hidden, so the panel gives up its layout space when not shown.
            ContinuationPanel.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region List property

        /// <summary>
        /// The backing store for the <see cref="ListNamesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ListNamesProperty = DependencyProperty.Register("ListNames", typeof(IDictionary<string, string>), typeof(LoadListFlowStepUserControl), new PropertyMetadata(null));


        /// <summary>
        /// Gets or sets the list property and returns its values.
        /// </summary>
        public IDictionary<string, string> ListNames
        {
            get { return (IDictionary<string, string>) GetValue(ListNamesProperty); }
            set { SetValue(ListNamesProperty, value); }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// With Tag "1" the control is in reduced mode and hides the list picker and continuation
        /// panel. Otherwise empty selections default to the first entry, so a new step never starts
        /// with no list or continuation choice.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string tagString = Tag as string;
            if (tagString != null && tagString == "1")
            {
                ListNameComboBox.Visibility = Visibility.Collapsed;
                ContinuationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // SelectedIndex is -1 when nothing is selected. Setting 0 on an empty item source
                // leaves it at -1.
                if (ListNameComboBox.SelectedIndex < 0)
                {
                    ListNameComboBox.SelectedIndex = 0;
                }
                if (ContinueOnlyOnDataChangeComboBox.SelectedIndex < 0)
                {
                    ContinueOnlyOnDataChangeComboBox.SelectedIndex = 0;
                }
            }
        }


        /// <summary>
        /// Reports a list switch to the enclosing flow only after the bound step already carries
        /// the newly selected list name. This happens when the selected item's value equals the
        /// step's Name.
        /// </summary>
        private void OnListNameComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips deselection, where SelectedIndex drops to -1.
            if (ListNameComboBox.SelectedIndex > -1)
            {
                // Outside a FlowUserControl, for example before the control is in the visual tree,
                // there is no flow to notify and the change is ignored.
                var flow = this.GetParent<FlowUserControl>();
                if (flow != null)
                {
                    // handle the change of the list name of load list step (in case the step gets switched, directly upon selecting)
                    if (DataContext is LoadListFlowStepInfo loadListStep)
                    {
                        // Handles exactly one added item whose value matches the step name.
                        // Selections that the binding has not yet written back to the step are not
                        // reported.
                        if (e.AddedItems.Count == 1 && e.AddedItems[0] is KeyValuePair<string, string> addedKVP && addedKVP.Value != null && addedKVP.Value == loadListStep.Name)
                        {
                            var oldListNameToHandle = (string)null;
                            // The previous list is passed only when exactly one item was removed
                            // and it names a different list. On the first selection, or when the
                            // name is unchanged, null is passed.
                            if (e.RemovedItems.Count == 1 && e.RemovedItems[0] is KeyValuePair<string, string> removedKVP && removedKVP.Value != null && removedKVP.Value != loadListStep.Name)
                            {
                                oldListNameToHandle = removedKVP.Value;
                            }
                            flow.HandleStepListChange(loadListStep, oldListNameToHandle);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
