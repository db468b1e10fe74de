using System;
using Obdenix.HUB.Data.Common.Attributes;

namespace Obdenix.HUB.Data.Models;

public partial class RefreshToken
{
    /// <summary>
    /// A token comes from a user, a user group or a box, and the id that applies is the one set.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// User ID for User-originated tokens (when known), otherwise null.
    /// </summary>
    public int? UserId { get; set; }

    /// <summary>
    /// User Group Id for UserGroup-originated tokens (when known), otherwise null.
    /// </summary>
    public int? UserGroupId { get; set; }

    /// <summary>
    /// The raw encrypted token string.
    /// </summary>
    [Encrypted]
    public string Token { get; set; }
    
    /// <summary>
    /// The token is valid only before this time and while IsRevoked is false.
    /// </summary>
    public DateTime ExpiryDate { get; set; }
    public bool IsRevoked { get; set; }
    /// <summary>
    /// Set together with IsRevoked so the time of revocation is kept.
    /// </summary>
    public DateTime? RevokedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    
    /// <summary>
    /// The session Id for box-originated refresh tokens.
    /// </summary>
    public int? BoxId { get; set; }

    public User User { get; set; } = null!;
    public UserGroup UserGroup { get; set; } = null!;
    public Box Box { get; set; } = null!;

}
