/*
 * Decides, for one row of the visualization list, whether its stop, start or delete button
 * applies, chosen by the converter parameter. A row counts as playing when its ObdenixId matches
 * the default id of the device selected in the open box management dialog, ignoring case. Stop is
 * offered for the playing row, start for every other row, and delete for every row except one
 * fixed id.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.Administration.ManageBoxViews;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// converts a visualization item in the visualization list to a boolean used for the visibility of the three buttons (delete, start, stop)
    /// </summary>
    public class VisualizationItemValueToBoolConverter : IValueConverter
    {
        public static VisualizationItemValueToBoolConverter Instance = new VisualizationItemValueToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reads the dialog's current selection on every call, so an open dialog with a
            // selected device is required before any row converts.
            var device = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice;

            string param = parameter as string;
            var vis = value as VisualizationItemViewModel;
            if (vis == null)
            {
                return false;
            }

            var visId = vis.ObdenixId;
            bool isVisPlayed = false;

            // An empty or null default id means no row is playing, so every row offers start and
            // none offers stop.
            if (!device.DefaultId.IsNullOrEmpty() && visId.Equals(device.DefaultId, StringComparison.OrdinalIgnoreCase))
            {
                isVisPlayed = true;
            }
            else
            {
                isVisPlayed = false;
            }

            if (param == "stop")
            {
                return isVisPlayed;
            }

            if (param == "start")
            {
                return !isVisPlayed;
            }

            // This comparison is case-sensitive against one fixed id, so that row never offers
            // delete.
            if (param == "delete")
            {
                return !string.Equals(visId, "b8dbaa27-6044-4569-8902-e621cd9c99ac", StringComparison.InvariantCulture);
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

       
    }

}
