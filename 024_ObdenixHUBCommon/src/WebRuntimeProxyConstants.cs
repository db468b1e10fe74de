/*
 * Names the cookies, storage key, path segments and query key of the web runtime proxy; the device
 * cookie and the device storage key share one string, and ViewerStylesSegment is a file name
 * rather than a prefixed segment.
 */
namespace Obdenix.HUB.Common;

public static class WebRuntimeProxyConstants
{
    public const string DeviceCookieName = "PbWebRuntimeDeviceKey";
    public const string DeviceStorageKey = "PbWebRuntimeDeviceKey";
    public const string FindStateSegment = "pb-find-state";
    public const string DeviceEnrollSegment = "pb-device-enroll";
    public const string DeviceStateSegment = "pb-device-state";
    public const string UserCookieName = "PbWebRuntimeUserToken";
    public const string UserLoginSegment = "pb-user-login";
    public const string UserLogoutSegment = "pb-user-logout";
    public const string ViewerStylesSegment = "styles.css";
    public const string SnapshotQueryKey = "pbsnapshot";
}
