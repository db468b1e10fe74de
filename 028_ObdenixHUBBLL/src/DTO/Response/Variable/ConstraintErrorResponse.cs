/*
 * Error payload for a value that breaks a constraint. It carries a message plus the violated rule
 * as number bounds, a regex or allowed string values.
 */
namespace Obdenix.HUB.BLL.DTO.Response.Variable;

public class ConstraintErrorResponse
{
    public string ErrorMessage { get; set; }

    public NumberConstraintResponse NumberConstraint { get; set; }
    public RegexConstraintResponse RegexConstraint { get; set; }
    public List<StringConstraintResponse> StringConstraints { get; set; }
}

public class NumberConstraintResponse
{
    /// <summary>
    /// Bounds are sent as strings, not numbers.
    /// </summary>
    public string MinValue { get; set; }
    public string MaxValue { get; set; }
    public string TickSize { get; set; }
}

public class RegexConstraintResponse
{
    public string Regex { get; set; }
}

public class StringConstraintResponse
{
    public string Value { get; set; }
}
