/*
 * An object element is a string-keyed dictionary of arbitrary values.
 */
using System.Collections.Generic;

namespace Obdenix.ExtensionKit;

public class CustomListObjectElement : Dictionary<string, object>
{
}
