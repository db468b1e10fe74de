/*
 * Enumerates three message kinds: usage, log and authentication.
 */
namespace Obdenix.HUB.BoxConnection.Models;

public enum UsagesMessageType
{
    Usage,
    Log,
    Authentication
}
