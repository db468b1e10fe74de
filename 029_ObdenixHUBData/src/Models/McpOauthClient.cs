/*
 * Records an OAuth client registered for MCP access: its id and secret, its creation time and
 * optional expiry, and its redirect URIs, grant types, response types and scope, all kept as
 * strings.
 */
using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class McpOauthClient
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string RedirectUris { get; set; }
        public string TokenEndpointAuthMethod { get; set; }
        public string GrantTypes { get; set; }
        public string ResponseTypes { get; set; }
        public string ClientName { get; set; }
        public string ClientUri { get; set; }
        public string Scope { get; set; }
    }
}
