/*
 * Declares a log update callback that takes only the event args and no sender.
 */
namespace Obdenix.Designer.Helpers
{
    internal delegate void LogUpdatedEventHandler(LogUpdatedEventArgs e);
}
