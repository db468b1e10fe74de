/*
 * Lists the Phone and Desktop web modes, 0 and 1, each with a localization key.
 */
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    public enum WebModes
    {
        [LocalizedDescription("Enum_WebModes_Phone")]
        Phone = 0,
        [LocalizedDescription("Enum_WebModes_Desktop")]
        Desktop = 1
    }
}
