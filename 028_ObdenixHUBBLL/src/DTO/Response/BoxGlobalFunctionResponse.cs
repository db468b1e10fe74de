using Newtonsoft.Json.Linq;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// Model for the global function constraint
/// </summary>
public class GlobalFunctionConstraintResponse
{
    /// <summary>
    /// A null object leaves every field at its default and Type null; unknown type names only set
    /// Type.
    /// </summary>
    public GlobalFunctionConstraintResponse(JObject jObject) 
    {
        if (jObject == null)
            return;

        var type = jObject.Value<string>("Type");

        if (type == "NumberConstraint")
        {
            // Values are read as int, so fractional limits in the JSON are converted to whole
            // numbers.
            Max = jObject.Value<int>("Max");
            Min = jObject.Value<int>("Min");
            TickSize = jObject.Value<int>("TickSize");
        }
        else if (type == "StringConstraint" )
        {
            // A Regex array wins over Values and only its first entry is kept; an empty array
            // throws.
            if (jObject["Regex"] != null && jObject["Regex"].Type != JTokenType.Null)
                Regex = jObject["Regex"].ToObject<List<string>>()[0];
            else
                Values = jObject["Values"].ToObject<List<string>>();
        }

        Type = type;
    }

    /// <summary>
    /// Max value
    /// </summary>
    public int Max { get; set; }
        
    /// <summary>
    /// Min value
    /// </summary>
    public int Min { get; set; }
        
    /// <summary>
    /// Tick size
    /// </summary>
    public int TickSize { get; set; }
        
    /// <summary>
    /// Values
    /// </summary>
    public List<string> Values { get; set; }
        
    /// <summary>
    /// RegEx for values
    /// </summary>
    public string Regex { get; set; }
        
    /// <summary>
    /// Constraint type
    /// </summary>
    public string Type { get; set; }
}

/// <summary>
/// Model for the global function
/// </summary>
public class GlobalFunctionParameterResponse
{
    /// <summary>
    /// A null model leaves all fields at their defaults, including a null Constraint.
    /// </summary>
    public GlobalFunctionParameterResponse(GlobalFunctionParameterModel m)
    {
        if (m == null)
            return;
        ParameterName = m.ParameterName;
        ParameterType = m.ParameterType;
        UseConstraint = m.UseConstraint;
        // Always creates a constraint object, even when UseConstraint is false; a null
        // m.Constraint yields one with a null Type.
        Constraint = new GlobalFunctionConstraintResponse(m.Constraint);
    }

    /// <summary>
    /// Parameter name
    /// </summary>
    public string ParameterName { get; set; }
        
    /// <summary>
    /// Parameter type
    /// </summary>
    public int ParameterType { get; set; }
        
    /// <summary>
    /// True if use constraint
    /// </summary>
    public bool UseConstraint { get; set; }
        
    /// <summary>
    /// Constrain
    /// </summary>
    public GlobalFunctionConstraintResponse Constraint { get; set; }
}

/// <summary>
/// Model for the global function
/// </summary>
public class GlobalFunctionResponse
{
    public GlobalFunctionResponse(GlobalFunctionModel m)
    {
        Name = m.Name;
        Description = m.Description;
        IsSharedFunction = m.IsSharedFunction;
        IsUserVisible = m.IsUserVisible;
        PreFunctionStatement = m.PreFunctionStatement;
        Script = m.Script;
        ReturnType = m.ReturnType;
        // Parameters must be non-null; a null list throws here, and each null entry becomes an
        // empty parameter response.
        Parameters = m.Parameters.Select(a => new GlobalFunctionParameterResponse(a)).ToList();
    }

    /// <summary>
    /// Name of the function
    /// </summary>
    public string Name { get; set; }
        
    /// <summary>
    /// Description of the function
    /// </summary>
    public string Description { get; set; }
        
    /// <summary>
    /// True if the function is shared
    /// </summary>
    public bool IsSharedFunction { get; set; }
        
    /// <summary>
    /// True if the function is visible to the user
    /// </summary>
    public bool IsUserVisible { get; set; }
        
    /// <summary>
    /// Pre function statement
    /// </summary>
    public object PreFunctionStatement { get; set; }
        
    /// <summary>
    /// Script
    /// </summary>
    public string Script { get; set; }
        
    /// <summary>
    /// Return type
    /// </summary>
    public int ReturnType { get; set; }
        
    /// <summary>
    /// Parameters
    /// </summary>
    public List<GlobalFunctionParameterResponse> Parameters { get; set; }
}
