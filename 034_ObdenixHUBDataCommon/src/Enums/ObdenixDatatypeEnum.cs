/*
 * Three value types: String 0, Number 1, Boolean 2; an unset value is String.
 */
namespace Obdenix.HUB.Data.Common.Enums
{
    public enum ObdenixDatatypeEnum
    {
        String,
        Number,
        Boolean
    }
}
