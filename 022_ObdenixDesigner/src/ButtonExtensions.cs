using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides a collection of extension methods in order to simplify code snippets.
    /// </summary>
    internal static class ButtonExtensions
    {
        /// <summary>
        /// Fires the click event such as it would be performed by the user.
        /// </summary>
        public static void PerformClick(this Button value)
        {
            // A null button is ignored. Raising ButtonBase.ClickEvent runs the Click handlers, but
            // it does not execute a bound Command.
            value?.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
