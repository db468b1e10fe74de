/*
 * One colour entry in the chart colour list. It holds the colour string with change notification,
 * plus the available and recent colours offered to its picker.
 */
using System.Collections.ObjectModel;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls
{
    public class CustomColorBinding : NotifyableObject
    {
        private string? _color;

        public string Color
        {
            // Never returns null: an unset colour reads as an empty string, and ToString and the
            // joined list see the same empty string.
            get => _color ?? string.Empty;
            set => SetProperty(value, ref _color);
        }

        public ObservableCollection<ColorItem> AvailableColors { get; set; }
        public ObservableCollection<ColorItem> RecentColors { get; set; }

        public override string ToString()
        {
            return Color ?? "";
        }
    }
}
