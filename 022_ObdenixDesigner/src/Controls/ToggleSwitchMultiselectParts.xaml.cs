/*
 * Flips a toggle switch's label padding when the user picks a new label position. Opening the
 * position drop-down sets a flag that marks the next selection change as user-made. Only then is
 * the padding flipped through ControlInfoHelper, and the flag is cleared afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ToggleSwitchMultiselectParts.xaml
    /// </summary>
    public partial class ToggleSwitchMultiselectParts : UserControl
    {
        /// <summary>
        /// Stays false for selection changes raised without the drop-down opening, such as binding
        /// updates, so padding stays untouched.
        /// </summary>
        private bool _userInitiated;
        
        public ToggleSwitchMultiselectParts()
        {
            InitializeComponent();
        }
        
        private void LabelPositionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_userInitiated)
                return;
            if (sender is ComboBox comboBox)
            {
                // A SelectedValue that is not a ControlLabelPlacement falls back to the enum's
                // default value.
                var selected = comboBox.SelectedValue is ControlLabelPlacement selectedItem
                    ? selectedItem 
                    : default(ControlLabelPlacement);
                var current = DataContext as DataModels.ToggleSwitchInfo;
                var flippedPadding = ControlInfoHelper
                    .FlipLabelPaddingOnLabelPositionChange(current.LabelPadding, selected);
                current.LabelPadding = flippedPadding;
            }
            _userInitiated = false;
        }

        private void LabelPositionDropDownOpened(object sender, System.EventArgs e)
        {
            _userInitiated = true;
        }
    }
}
