/*
 * A BoxConnectionException subtype, so handlers for the base type also catch it.
 */
namespace Obdenix.HUB.BoxConnection.Exceptions;

public class BoxForbiddenException : BoxConnectionException
{
    public BoxForbiddenException() { }
    public BoxForbiddenException(string message) : base(message) { }
}
