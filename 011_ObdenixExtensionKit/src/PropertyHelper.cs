using System;
using System.Text;

namespace Obdenix.ExtensionKit;

/// <summary>
/// Masks the value of a masked list property (such as a password) while it is stored or sent, and
/// unmasks it for the extension: UTF-8 text as Base64.
/// </summary>
public static class PropertyHelper
{
    public static string Encode(string value) =>
        string.IsNullOrEmpty(value) ? value : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

    public static string Decode(string value) =>
        string.IsNullOrEmpty(value) ? value : Encoding.UTF8.GetString(Convert.FromBase64String(value));
}
