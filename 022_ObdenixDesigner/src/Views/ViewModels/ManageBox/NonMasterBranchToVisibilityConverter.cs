using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// Converts a box's effective branch name to a visibility: visible for a branch build, collapsed
    /// for an empty branch or "master" (any casing), as the box manager's "Update to Release" entry
    /// needs.
    /// </summary>
    public class NonMasterBranchToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance for bindings made in code.
        /// </summary>
        public static NonMasterBranchToVisibilityConverter Instance = new NonMasterBranchToVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var branchName = value as string;
            return !string.IsNullOrWhiteSpace(branchName) && !string.Equals(branchName, "master", StringComparison.OrdinalIgnoreCase)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
