using System;

namespace Obdenix.WebServer.Core.Attributes
{
    /// <summary>
    /// Ein leeres Passwort ist erlaubt.
    /// </summary>
    public class AllowEmptyPasswordAttribute : Attribute
    {
    }
}
