/*
 * Attribute holding a custom list icon key; a null key becomes empty.
 */
using System;

namespace Obdenix.ExtensionKit;

public class CustomListIconAttribute : Attribute
{
    public CustomListIconAttribute(string key) => Key = key ?? string.Empty;

    public string Key { get; }
}
