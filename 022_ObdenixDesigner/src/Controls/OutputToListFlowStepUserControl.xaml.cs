using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for OutputToListFlowStepUserControl.xaml
    /// </summary>
    public partial class OutputToListFlowStepUserControl : UserControl
    {
        public OutputToListFlowStepUserControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // With Tag "1" the action, list and continuation pickers are all hidden. Otherwise
            // each empty picker defaults to its first entry, so the step has a complete initial
            // configuration.
            string tagString = Tag as string;
            if (tagString != null && tagString == "1")
            {
                ActionComboBox.Visibility = Visibility.Collapsed;
                ListNameComboBox.Visibility = Visibility.Collapsed;
                ContinuationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (ActionComboBox.SelectedIndex < 0)
                {
                    ActionComboBox.SelectedIndex = 0;
                }
                if (ListNameComboBox.SelectedIndex < 0)
                {
                    ListNameComboBox.SelectedIndex = 0;
                }
                if (ContinuationComboBox.SelectedIndex < 0)
                {
                    ContinuationComboBox.SelectedIndex = 0;
                }
            }
        }

        #region Show continuation panel property

        /// <summary>
        /// The backing store for the <see cref="ShowContinuationPanelProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowContinuationPanelProperty = DependencyProperty.Register("ShowContinuationPanel", typeof(bool), typeof(OutputToListFlowStepUserControl), new PropertyMetadata(true, OnShowContinuationPanelPropertyChanged));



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
            (d as OutputToListFlowStepUserControl)?.OnShowContinuationPanel((bool) e.OldValue, (bool) e.NewValue);
        }



        /// <summary>
        /// Called when the value of the <see cref="ShowContinuationPanelProperty"/> dependency property changed.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        protected virtual void OnShowContinuationPanel(bool oldValue, bool newValue)
        {
            // A non-null Tag that is not a string, or that equals "1", blocks the update. This
            // keeps the panel collapsed in reduced mode even if ShowContinuationPanel becomes
            // true.
            if (Tag != null)
            {
                string tagString = Tag as string;
                if (tagString == null || tagString == "1")
                {
                    return;
                }
            }

            // Collapsed removes the panel from layout entirely instead of reserving its space.
            ContinuationPanel.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion


        #region List names property

        /// <summary>
        /// The backing store for the <see cref="ListNamesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ListNamesProperty = DependencyProperty.Register("ListNames", typeof(IDictionary<string, string>), typeof(OutputToListFlowStepUserControl), new PropertyMetadata(null, OnListNamesPropertyChanged));



        /// <summary>
        /// Gets or sets the list names.
        /// </summary>
        public IDictionary<string, string> ListNames
        {
            get { return (IDictionary<string, string>) GetValue(ListNamesProperty); }
            set { SetValue(ListNamesProperty, value); }
        }


        /// <summary>
        /// Called when the value of the <see cref="ListNamesProperty"/> dependency property changed.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> on which the property changed.</param>
        /// <param name="e">Provides information about the property change.</param>
        private static void OnListNamesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OutputToListFlowStepUserControl)?.OnListNames((IDictionary<string, string>) e.OldValue, (IDictionary<string, string>) e.NewValue);
        }



        /// <summary>
        /// Called when the value of the <see cref="ListNamesProperty"/> dependency property changed.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        protected virtual void OnListNames(IDictionary<string, string> oldValue, IDictionary<string, string> newValue)
        {
        }

        #endregion
    }
}
