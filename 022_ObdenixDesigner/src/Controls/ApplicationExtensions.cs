using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Questions about the application's open windows.
    /// </summary>
    internal static class ApplicationExtensions
    {
        /// <summary>
        /// True when a window other than the one that holds <paramref name="element"/> is shown,
        /// for example a dialog with a designer of its own; drops are refused then.
        /// </summary>
        public static bool AreMultipleWindowsOpen(this Application application, DependencyObject element)
        {
            if (application == null)
            {
                return false;
            }

            var ownWindow = element as Window ?? Window.GetWindow(element);
            return application.Windows.OfType<Window>().Any(w => w != ownWindow && w.IsVisible);
        }
    }
}
