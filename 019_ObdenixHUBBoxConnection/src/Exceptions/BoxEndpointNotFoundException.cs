/*
 * Derives directly from Exception, so handlers catching BoxConnectionException do not catch it.
 */
namespace Obdenix.HUB.BoxConnection.Exceptions;

public class BoxEndpointNotFoundException : Exception
{
    public BoxEndpointNotFoundException() { }
    public BoxEndpointNotFoundException(string message) : base(message) { }
}
