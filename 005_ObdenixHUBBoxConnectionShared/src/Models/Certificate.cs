/*
 * A certificate summary; StoreName is an int, and the validity window runs from NotBefore to
 * NotAfter.
 */
using System;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class Certificate
    {
        public string Thumbprint { get; set; }
        public int StoreName { get; set; }
        public string Issuer { get; set; }
        public string Subject { get; set; }
        public DateTime NotAfter { get; set; }
        public DateTime NotBefore { get; set; }
    }
}
