/*
 * Models a box device with its connection details, login credentials, runtime information and JWT
 * key pair, along with its links to user groups, state rows, a state log and one optional
 * scheduled app upload. The constructor fills the three collections with empty HashSets, so code
 * can add to them on a fresh instance without a null check. Password and both key arrays carry the
 * Encrypted attribute, unlike the other fields.
 */
#pragma warning disable CS8632
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Obdenix.HUB.Data.Common.Attributes;

namespace Obdenix.HUB.Data.Models;

public class Box
{
    public Box()
    {
        BoxStateLogs = new HashSet<BoxStateLog>();
        UserGroupBoxes = new HashSet<UserGroupBox>();
        BoxStates = new HashSet<BoxState>();
    }

    public int BoxId { get; set; }
    public string? Name { get; set; }
    public string? Username { get; set; }

    [Encrypted]
    public string? Password { get; set; }
    /// <summary>
    /// IsWindowsAdminUser and ConnectionEncrypted are nullable bools, so null can be stored apart
    /// from false.
    /// </summary>
    public bool? IsWindowsAdminUser { get; set; }
    public string? IPAddress { get; set; }
    public string? RuntimeVersion { get; set; }
    public string? RuntimeBranch { get; set; }
    public string? DeviceID { get; set; }
    public bool? ConnectionEncrypted { get; set; }
    public string? VisualizationID { get; set; }
    public string? PhysicalAddresses { get; set; }

    [Encrypted]
    public byte[]? JwtPrivateKey { get; set; }

    [Encrypted]
    public byte[]? JwtPublicKey { get; set; }

    public bool IsHubAuthTrusted { get; set; }

    public virtual BoxScheduledAppUpload? BoxScheduledAppUpload { get; set; }

    public virtual ICollection<BoxStateLog> BoxStateLogs { get; set; }

    public virtual ICollection<UserGroupBox> UserGroupBoxes { get; set; }
    public virtual ICollection<BoxState> BoxStates { get; set; }
}
