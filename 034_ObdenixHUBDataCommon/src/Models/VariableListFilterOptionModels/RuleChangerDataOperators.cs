/*
 * Fourteen comparison operators numbered 0 to 13 in order; an unset value is Contains, the first.
 */
namespace Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;

public enum RuleChangerDataOperators
{
    Contains,
    DoesNotContain,
    StartsWith,
    EndsWith,
    EqualTo,
    NotEqualTo,
    GreaterThan,
    LessThan,
    GreaterThanOrEqualTo,
    LessThanOrEqualTo,
    IsEmpty,
    NotIsEmpty,
    IsNull,
    NotIsNull
}
