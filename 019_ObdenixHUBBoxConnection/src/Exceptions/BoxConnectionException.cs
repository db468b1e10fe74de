/*
 * Base type that the forbidden and unauthorized box exceptions derive from.
 */
namespace Obdenix.HUB.BoxConnection.Exceptions;

public class BoxConnectionException : Exception
{
    public BoxConnectionException() { }
    public BoxConnectionException(string message) : base(message) { }
}
