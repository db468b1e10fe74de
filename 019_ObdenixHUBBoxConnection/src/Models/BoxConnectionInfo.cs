/*
 * Holds what is needed to reach and log in to one box: its address, credentials, encryption flag,
 * signing key and access scope. It can be built from stored Box and UserGroupBox records or from
 * explicit values. Clone copies it field by field, but the JwtPrivateKey array is shared by
 * reference rather than duplicated.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BoxConnection.Models;

public class BoxConnectionInfo
{
    public string Hostname { get; set; }
    public string IPAddress { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public bool IsWindowsAdminUser { get; set; }
    public bool? ConnectionEncrypted { get; set; }
    public string DeviceID { get; set; }
    public string RuntimeVersion { get; set; }
    public byte[] JwtPrivateKey { get; set; }
    public bool IsHubAuthTrusted { get; set; }
    public int? BoxId { get; set; }
    public int? UserGroupId { get; set; }
    public bool FullBoxAccess { get; set; }

    /// <summary>The address the box is reached at: its IP address, or its host name when none is stored.</summary>
    public string Address => string.IsNullOrWhiteSpace(IPAddress) ? Hostname : IPAddress;

    /// <summary>
    /// Private, so within this class only Clone uses it, setting every property through an object
    /// initializer.
    /// </summary>
    private BoxConnectionInfo() { }
    /// <summary>
    /// Built from stored records: host name comes from the box name, and credentials come from the
    /// user group link. UserGroupId and FullBoxAccess keep their defaults, and a null
    /// IsWindowsAdminUser becomes false.
    /// </summary>
    public BoxConnectionInfo(Box box, UserGroupBox userGroupBox)
    {
        Hostname = box.Name;
        IPAddress = box.IPAddress;
        Username = userGroupBox.Username;
        Password = userGroupBox.Password;
        ConnectionEncrypted = box.ConnectionEncrypted;
        DeviceID = box.DeviceID;
        RuntimeVersion = box.RuntimeVersion;
        IsHubAuthTrusted = box.IsHubAuthTrusted;
        JwtPrivateKey = box.JwtPrivateKey;
        BoxId = box.BoxId;
        IsWindowsAdminUser = userGroupBox.IsWindowsAdminUser ?? false;
    }

    /// <summary>
    /// Explicit-credentials form. It leaves UserGroupId and RuntimeVersion unset.
    /// </summary>
    public BoxConnectionInfo(string hostname, string ipAddress, string username, string password, bool? connectionEncrypted = null,
                             byte[] jwtPrivateKey = null, bool isHubAuthTrusted = false, int? boxId = null, string deviceId = null, bool fullBoxAccess = false,
                             bool isWindowsAdminUser = false)
    {
        Hostname = hostname;
        IPAddress = ipAddress;
        Username = username;
        Password = password;
        ConnectionEncrypted = connectionEncrypted;
        JwtPrivateKey = jwtPrivateKey;
        IsHubAuthTrusted = isHubAuthTrusted;
        BoxId = boxId;
        DeviceID = deviceId;
        FullBoxAccess = fullBoxAccess;
        IsWindowsAdminUser = isWindowsAdminUser;
    }

    /// <summary>
    /// Form without credentials that carries a UserGroupId instead. Username, Password, DeviceID
    /// and RuntimeVersion stay null, and the caller is never a Windows admin user.
    /// </summary>
    public BoxConnectionInfo(string hostname, string ipAddress, bool? connectionEncrypted = null,
                             byte[] jwtPrivateKey = null, bool isHubAuthTrusted = false, int? boxId = null, int? userGroupId = null, bool fullBoxAccess = false)
    {
        Hostname = hostname;
        IPAddress = ipAddress;
        ConnectionEncrypted = connectionEncrypted;
        JwtPrivateKey = jwtPrivateKey;
        IsHubAuthTrusted = isHubAuthTrusted;
        BoxId = boxId;
        UserGroupId = userGroupId;
        FullBoxAccess = fullBoxAccess;
        IsWindowsAdminUser = false;
    }

    /// <summary>
    /// Copies every property, including UserGroupId and FullBoxAccess, which no single constructor
    /// sets together with credentials.
    /// </summary>
    public BoxConnectionInfo Clone()
    {
        return new BoxConnectionInfo
               {
                   Hostname = Hostname,
                   IPAddress = IPAddress,
                   Username = Username,
                   Password = Password,
                   ConnectionEncrypted = ConnectionEncrypted,
                   DeviceID = DeviceID,
                   RuntimeVersion = RuntimeVersion,
                   IsHubAuthTrusted = IsHubAuthTrusted,
                   JwtPrivateKey = JwtPrivateKey,
                   BoxId = BoxId,
                   IsWindowsAdminUser = IsWindowsAdminUser,
                   UserGroupId = UserGroupId,
                   FullBoxAccess = FullBoxAccess
               };
    }
}
