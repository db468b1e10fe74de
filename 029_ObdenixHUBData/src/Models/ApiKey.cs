/*
 * Describes an API key tied to one user group through UserGroupID and the UserGroup navigation,
 * with activation, optional expiry, scopes and revocation details, plus audit ids and update time.
 */
#nullable disable
using System;

namespace Obdenix.HUB.Data.Models;

public class ApiKey
{
    public int ApiKeyId { get; set; }

    public int UserGroupID { get; set; }

    public string Key { get; set; }

    public DateTime CreatedDate { get; set; }

    public DateTime? ExpiryDate { get; set; }

    public bool IsActive { get; set; }

    public string Description { get; set; }

    public string Scopes { get; set; }

    /// <summary>
    /// Revoked is a flag separate from IsActive, and RevokedDate is nullable, so a key that was
    /// never revoked needs no date.
    /// </summary>
    public bool Revoked { get; set; }

    public DateTime? RevokedDate { get; set; }

    public string RevokedReason { get; set; }

    public int? CreatedBy { get; set; }

    public int? UpdatedBy { get; set; }

    public DateTime? UpdateDate { get; set; }

    public UserGroup UserGroup { get; set; }
}
