/*
 * Attribute naming the embedded resource used as an extension's icon; a null key becomes empty.
 */
using System;

namespace Obdenix.ExtensionKit;

public class ExtensionIconAttribute : Attribute
{
    public ExtensionIconAttribute(string key) => Key = key ?? string.Empty;

    public string Key { get; }
}
