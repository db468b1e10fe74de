/*
 * Records an issued MCP OAuth token for a user group and a client id, with its scope, expiry and
 * creation times, a revocation flag and the token that replaced it.
 */
using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class McpOauthToken
    {
        public int McpOauthTokenId { get; set; }
        public string Token { get; set; }
        public string Scope { get; set; }
        public int UserGroupId { get; set; }
        public string ClientId { get; set; }
        public DateTime ExpiresAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsRevoked { get; set; }
        public string ReplacedByToken { get; set; }

        public virtual UserGroup UserGroup { get; set; }
    }
}
