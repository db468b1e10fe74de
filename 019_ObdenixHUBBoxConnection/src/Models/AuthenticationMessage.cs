/*
 * Carries the box's reply to an authentication request, stating whether it was accepted.
 */
namespace Obdenix.HUB.BoxConnection.Models;

public class AuthenticationMessage : UsagesBaseMessage
{
    public override UsagesMessageType MessageType => UsagesMessageType.Authentication;
    public bool IsAuthenticated { get; set; }
}
