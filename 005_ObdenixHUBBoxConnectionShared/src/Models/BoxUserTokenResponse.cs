/*
 * A token string and the DateTime it expires.
 */
using System;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxUserTokenResponse
    {
        public string Token { get; set; }
        public DateTime Expires { get; set; }
    }
}
