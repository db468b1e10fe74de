/*
 * Names a string-to-string dictionary for context menu options, adding nothing to Dictionary.
 */
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks
{
    public class ContextMenuOptions : Dictionary<string, string>
    {
    }
}
