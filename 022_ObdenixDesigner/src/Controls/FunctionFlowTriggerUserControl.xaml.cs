/*
 * Code-behind for a trigger control that lets the user pick a function name from a combo box fed
 * by the FunctionNames dictionary dependency property. When loaded, a Tag of "1" hides the combo
 * box; otherwise a combo box with no selection is given its first entry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for FunctionFlowTriggerUserControl.xaml
    /// </summary>
    public partial class FunctionFlowTriggerUserControl : UserControl
    {
        public FunctionFlowTriggerUserControl()
        {
            InitializeComponent();
        }

        #region Function names property

        /// <summary>
        /// The backing store for the <see cref="FunctionNamesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FunctionNamesProperty = DependencyProperty.Register("FunctionNames", typeof(IDictionary<string, string>), typeof(FunctionFlowTriggerUserControl), new PropertyMetadata(null));
        

        /// <summary>
        /// Gets or sets the function names.
        /// </summary>
        public IDictionary<string, string> FunctionNames
        {
            // The registered default is null, so this returns null until a dictionary is set or
            // bound.
            get { return (IDictionary<string, string>) GetValue(FunctionNamesProperty); }
            set { SetValue(FunctionNamesProperty, value); }
        }

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string tagString = Tag as string;
            // Any non-string Tag, or any string other than "1", takes the else branch and keeps
            // the combo box visible.
            if (tagString != null && tagString == "1")
            {
                FunctionNameComboBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (FunctionNameComboBox.SelectedIndex < 0)
                {
                    // A combo box with no selection is set to index 0 so it shows a default
                    // choice.
                    FunctionNameComboBox.SelectedIndex = 0;
                }
            }
        }
    }
}
