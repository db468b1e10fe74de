/*
 * Maps a cloud connection state to an icon resource key for WPF bindings: Valid gives the check
 * icon, Disabled the warning icon and Invalid the cross icon, while any other state, or a value
 * that is not a state at all, yields null.
 */
using System.Windows.Data;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Syncfusion.UI.Xaml.Grid;

namespace Obdenix.Designer
{
    public class EdgeCloudConnectionStateToIconConverter : IValueConverter
    {
        /// <summary>
        /// One shared, stateless instance that callers can reuse instead of creating their own.
        /// </summary>
        public static EdgeCloudConnectionStateToIconConverter Instance = new EdgeCloudConnectionStateToIconConverter();
        
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ObdenixEdgeMappingInfoObject.EdgeCloudConnectionState state)
            {
                switch (state)
                {
                    case ObdenixEdgeMappingInfoObject.EdgeCloudConnectionState.Valid:
                        return "pb_icon_status_check";
                    case ObdenixEdgeMappingInfoObject.EdgeCloudConnectionState.Disabled:
                        return "pb_icon_status_warning";
                    case ObdenixEdgeMappingInfoObject.EdgeCloudConnectionState.Invalid:
                        return "pb_icon_status_cross";
                    default:
                        return null;
                }
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; converting an icon key back to a state throws.
            throw new System.NotSupportedException();
        }
    }
}
