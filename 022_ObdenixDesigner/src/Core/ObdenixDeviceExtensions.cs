using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Addresses of a box's web server (040): the secure channel is https on port 40405, the
    /// unsecure one http on port 40404.
    /// </summary>
    public static class ObdenixDeviceExtensions
    {
        /// <summary>
        /// The base address, ending in "/", at the box's host name when <paramref name="useName"/>
        /// is set, else at its <see cref="ObdenixDevice.Address"/>. The unsecure channel is taken
        /// only when <paramref name="secure"/> is false and the box has not reported it denied.
        /// </summary>
        public static Uri GetBaseUri(this ObdenixDevice device, bool useName = false, bool secure = true)
        {
            var host = useName ? device.Name : device.Address;
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            var useSecure = secure || (bool.TryParse(device.UnsecureChannelDenied, out var denied) && denied);
            return new UriBuilder(useSecure ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, host, useSecure ? 40405 : 40404).Uri;
        }
    }
}
