/*
 * Event data naming, by ID, the box that has started.
 */
namespace Obdenix.HUB.BoxConnection;

public record OnBoxStartedEventArgs(int BoxID);
