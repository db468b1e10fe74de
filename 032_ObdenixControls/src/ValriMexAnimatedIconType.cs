namespace Obdenix.Controls
{
    /// <summary>
    /// Defines the available animated icon types for ValriMexAnimatedIcon.
    /// The icons are animated versions of the FontAwesome icons used by the regular Icon control.
    /// </summary>
    public enum ValriMexAnimatedIconType
    {
        /// <summary>
        /// Three dots pulsing animation (ellipsis-h). Default type.
        /// </summary>
        ThreeDots,

        /// <summary>
        /// Circle with dots pulsing animation (circle-dots).
        /// </summary>
        DotCircle,

        /// <summary>
        /// Upload animation (upload).
        /// </summary>
        Upload,

        /// <summary>
        /// Download animation (download).
        /// </summary>
        Download,

        /// <summary>
        /// Search in a list animation (find-in-page-alt).
        /// </summary>
        SearchInList,

        /// <summary>
        /// Search animation (bootstrap magnifying glass).
        /// </summary>
        Search,

        /// <summary>
        /// Connect to animation (highlighted connect-to-data-source icon).
        /// </summary>
        ConnectTo
    }
}
