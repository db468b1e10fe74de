/*
 * A generic wrapper that carries one typed Data payload.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class ConnectionResult<T>
    {
        public T Data { get; set; }
    }
}
