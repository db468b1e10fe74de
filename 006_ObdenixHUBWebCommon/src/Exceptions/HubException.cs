/*
 * General application exception that carries only an error message.
 */
namespace Obdenix.HUB.Web.Common.Exceptions;

public class HubException : Exception
{
    public HubException(string errorMessage) : base(errorMessage)
    {
    }
}
