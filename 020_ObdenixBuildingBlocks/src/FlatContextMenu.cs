/*
 * Context menu that takes its style from its own type key and shares static active and inactive
 * foreground brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class FlatContextMenu : ContextMenu
    {
        public static Brush ForegroundActiveBrush = Constants.BrushMenuItem;
        public static Brush ForegroundDeactiveBrush = Brushes.LightGray;

        public FlatContextMenu()
        {
            DefaultStyleKey = typeof(FlatContextMenu);
        }
    }
}
