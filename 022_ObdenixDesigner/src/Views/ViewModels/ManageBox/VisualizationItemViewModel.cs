/*
 * Represents one uploaded visualization in the list: a title, an id, an upload time and the
 * visibility of its played button. Everything except the button visibility is fixed at
 * construction. The constructor marks the item as played when its id matches the default id of the
 * device selected in the open box management dialog.
 */
using System;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.Administration.ManageBoxViews;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    public class VisualizationItemViewModel : NotifyableObject
    {
        private Visibility _playedButtonVisibility = Visibility.Collapsed;

        public string ObdenixTitle { get; }

        public string ObdenixCaption
        {
            get
            {
                // Rebuilt on each read, for example "Demo (" followed by the upload time and ")",
                // using the current culture's date format.
                return this.ObdenixTitle + " (" + this.UploadTime.ToString() + ")";
            }
        }

        public string ObdenixId { get; }

        public DateTime UploadTime { get; }

        public Visibility PlayedButtonVisibility
        {
            get
            {
                return this._playedButtonVisibility;
            }
            set
            {
                this.SetProperty(value, ref this._playedButtonVisibility, "PlayedButtonVisibility");
            }
        }

        public VisualizationItemViewModel(string obdeNixTitle, string obdeNixId, string uploadTime)
        {
            var device = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice;

            this.ObdenixId = obdeNixId;
            this.ObdenixTitle = obdeNixTitle;

            // TryParse reads the text with the current culture. An unparsable time leaves
            // UploadTime at DateTime.MinValue, which then shows in ObdenixCaption.
            if (DateTime.TryParse(uploadTime, out var time))
            {
                this.UploadTime = time;
            }

            // Same playing test as VisualizationItemValueToBoolConverter, but evaluated only here.
            // A later change of the device's default id does not update this visibility unless the
            // setter is called.
            if (!device.DefaultId.IsNullOrEmpty() && obdeNixId.Equals(device.DefaultId, StringComparison.OrdinalIgnoreCase))
            {
                this.PlayedButtonVisibility = Visibility.Visible;
            }
        }
    }
}
