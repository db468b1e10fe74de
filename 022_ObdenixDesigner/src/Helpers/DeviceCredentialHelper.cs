/*
 * Encodes a credential as Base64 of ASCII "user:password", the form of an HTTP Basic value, and
 * decodes it back.
 */
using System;
using System.Text;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Helpers;

internal static class DeviceCredentialHelper
{
    public static string ConvertToHeaderFormatString(DeviceCredential credential)
    {
        // Returns null unless both user name and password contain non-whitespace.
        if (credential != null && credential.UserName.IsNotNullOrWhiteSpace() && credential.Password.IsNotNullOrWhiteSpace())
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes((credential.UserName ?? string.Empty) + ":" + (credential.Password ?? string.Empty)));
        }

        return null;
    }

    public static DeviceCredential ConvertToCredential(string credentialString)
    {
        if (credentialString.IsNotNullOrEmpty())
        {
            credentialString = Encoding.ASCII.GetString(Convert.FromBase64String(credentialString));
            // Split stops at the first colon, so a password may contain colons; "user:" yields one
            // part and an empty password. Invalid Base64 throws FormatException.
            var parts = credentialString.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 1)
            {
                return new DeviceCredential(parts[0], string.Empty);
            }

            if (parts.Length == 2)
            {
                return new DeviceCredential(parts[0], parts[1]);
            }
        }

        return null;
    }
}
