/*
 * Code-behind for the radio-button label settings shown when several controls are selected. It
 * mirrors the label padding when the user picks a new label placement. Opening the placement
 * drop-down arms a flag. The next selection change acts only while that flag is set and then
 * clears it, so selection changes raised by binding or loading leave the padding alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Controls;

namespace Obdenix.Designer.Controls
{
#pragma warning disable SA1649 // File name should match first type name

    /// <summary>
    /// Interaction logic for RadioButtonMultiselectParts.xaml
    /// </summary>
    public partial class RadioButtonMultiselectParts : UserControl
#pragma warning restore SA1649 // File name should match first type name
    {
        //Used to detect false event popping up
        private bool _userInitiated = false;
        public RadioButtonMultiselectParts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The helper takes the current padding and the newly chosen placement and returns the
        /// padding to store on the bound RadioButtonInfo.
        /// </summary>
        private void LabelPositionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._userInitiated == false)
            {
                //do nothing
                return;
            }

            // Only a chosen placement (Left or Right) flips the padding.
            if (sender is ComboBox comboBox && comboBox.SelectedValue is ControlLabelPlacement profileSelected)
            {
                var viewModel = this.DataContext as RadioButtonInfo;
                var newPadding = ControlInfoHelper.FlipLabelPaddingOnLabelPositionChange(viewModel.LabelPadding, profileSelected);
                viewModel.LabelPadding = newPadding;
            }

            // This flag is cleared after every armed change, even when no placement value was
            // chosen, so a later change must follow another drop-down open to count.
            this._userInitiated = false;
        }

        /// <summary>
        /// Arms the flag for the selection change that follows the user opening the list.
        /// </summary>
        private void LabelPositionDropDownOpened(object sender, EventArgs e)
        {
            this._userInitiated = true;
        }
    }
}
