/*
 * Holds the display settings a notification uses, starting from fixed defaults that the
 * WebNotifierOptionsUserData presets override.
 */
namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Mutable options for notifications shown by page scripts.
    /// </summary>
    internal sealed class WebNotifierOptions
    {
        public string PanelBackground { get; set; } = "SteelBlue";

        public string TextForeground { get; set; } = "White";

        public string TextFontName { get; set; } = "Segoe UI";

        public double TextFontSize { get; set; } = 70.0;

        /// <summary>
        /// Left at 0 unless a factory overload or script sets it.
        /// </summary>
        public double CloseAfterMilliseconds { get; set; }

        public string TextAlignment { get; set; } = "Left";
    }
}
