using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class RunFunctionFlowStepUserControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RunFunctionFlowStepUserControl class.
        /// </summary>
        public RunFunctionFlowStepUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Dependency properties

        #region Show continuation panel property

        /// <summary>
        /// The backing store for the <see cref="ShowContinuationPanelProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowContinuationPanelProperty = DependencyProperty.Register("ShowContinuationPanel", typeof(bool), typeof(RunFunctionFlowStepUserControl), new PropertyMetadata(true, OnShowContinuationPanelPropertyChanged));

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
            (d as RunFunctionFlowStepUserControl)?.OnShowContinuationPanel((bool) e.OldValue, (bool) e.NewValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="ShowContinuationPanelProperty"/> dependency property changed.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        protected virtual void OnShowContinuationPanel(bool oldValue, bool newValue)
        {
            // Only a null Tag or a non-"1" string lets ShowContinuationPanel change visibility.
            // Any other Tag, including "1", returns early so reduced mode is not undone.
            if (Tag != null)
            {
                string tagString = Tag as string;
                if (tagString == null || tagString == "1")
                {
                    return;
                }
            }
            
            // Collapsed, not Hidden, so the surrounding layout closes up when the panel is off.
            ContinuationPanel.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion


        #region Function names property

        /// <summary>
        /// The backing store for the <see cref="FunctionNamesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FunctionNamesProperty = DependencyProperty.Register("FunctionNames", typeof(IDictionary<string, string>), typeof(RunFunctionFlowStepUserControl), new PropertyMetadata(null));



        /// <summary>
        /// Gets or sets the function names.
        /// </summary>
        public IDictionary<string, string> FunctionNames
        {
            get { return (IDictionary<string, string>) GetValue(FunctionNamesProperty); }
            set { SetValue(FunctionNamesProperty, value); }
        }

        #endregion

        #endregion

        /// <summary>
        /// With Tag "1" the function picker and continuation panel are hidden. Otherwise empty
        /// pickers default to their first entry, so a function and continuation are preselected.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string tagString = Tag as string;
            if (tagString != null && tagString == "1")
            {
                FunctionNameComboBox.Visibility = Visibility.Collapsed;
                ContinuationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Index 0 is set only when nothing is selected, so an existing binding-driven
                // selection is kept.
                if (FunctionNameComboBox.SelectedIndex < 0)
                {
                    FunctionNameComboBox.SelectedIndex = 0;
                }
                if (ContinuationComboBox.SelectedIndex < 0)
                {
                    ContinuationComboBox.SelectedIndex = 0;
                }
            }
        }
    }
}
