/*
 * A BoxConnectionException subtype whose read-only ShouldDeactivateBox flag tells handlers whether
 * to deactivate the box; it is set at construction and is false by default.
 */
namespace Obdenix.HUB.BoxConnection.Exceptions;

public class BoxUnauthorizedException : BoxConnectionException
{
    public bool ShouldDeactivateBox { get; }

    public BoxUnauthorizedException(bool shouldDeactivateBox = false)
    {
        ShouldDeactivateBox = shouldDeactivateBox;
    }

    public BoxUnauthorizedException(string message, bool shouldDeactivateBox = false) : base(message)
    {
        ShouldDeactivateBox = shouldDeactivateBox;
    }
}
