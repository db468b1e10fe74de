/*
 * Defines plain data shapes for the hub constraint JSON that VariableDataElement deserializes from
 * an MQTT user property and passes to ValidateConstrains; the numeric limits are kept as strings.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime;

public class VariableConstraintHub
{
    public string ErrorMessage { get; set; }
    public NumberHubConstraintDetails NumberConstraint { get; set; }
    public RegexHubConstraintDetails RegexConstraint { get; set; }
    public List<StringHubConstraintOption> StringConstraints { get; set; }
}

public class NumberHubConstraintDetails
{
    public string MinValue { get; set; }
    public string MaxValue { get; set; }
    public string TickSize { get; set; }
}

public class RegexHubConstraintDetails
{
    public string Pattern { get; set; }
}

public class StringHubConstraintOption
{
    public string Value { get; set; }
}
