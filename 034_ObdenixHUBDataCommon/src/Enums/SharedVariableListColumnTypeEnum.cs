/*
 * Column types numbered 0 to 4; an unset value is Identifier, not Unknown.
 */
#pragma warning disable

namespace Obdenix.HUB.Data.Common.Enums;

public enum SharedVariableListColumnTypeEnum
{
    Identifier,
    String,
    Boolean,
    Number,
    Unknown
}
