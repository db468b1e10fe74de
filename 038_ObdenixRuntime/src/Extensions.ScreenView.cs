/*
 * Returns the screen view's content as a Grid, or null when the content is some other type.
 */
using System.Windows.Controls;

namespace Obdenix.Runtime
{
    static class ScreenViewExtensions
    {
        public static Grid GetViewRoot(this Controls.ScreenView value)
        {
            return value.Content as Grid;
        }
    }
}
