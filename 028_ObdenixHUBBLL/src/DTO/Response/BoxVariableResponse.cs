/*
 * Turns a box's scalar variable model into a response and parses its loosely typed JSON constraint
 * into typed fields. Constraint type "1" fills Max, Min and TickSize, and type "0" fills either
 * Regex or Values. A null constraint leaves the response's Constraint null. Parse errors are
 * logged as warnings and never leave the constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Serilog;

namespace Obdenix.HUB.BLL.DTO.Response;

public class BoxVariableResponse
{
    public BoxVariableResponse(BoxVariableModel m)
    {
        this.Name                = m.Name;
        this.Accessibility       = m.Accessibility;
        this.Value               = m.Value;
        this.Type                = m.Type;
        this.Constraint          = m.Constraint == null ? null : new BoxVariableConstraintResponse(m.Constraint);
        // A null SetValueOnUpload counts as false.
        this.IsUploadDefined = m.SetValueOnUpload ?? false;
    }


    public string                            Name               { get; set; }
    public BoxVariableAccessibilityModel     Accessibility      { get; set; }
    public object                            Value              { get; set; }
    public string                            Type               { get; set; }
    public BoxVariableConstraintResponse     Constraint         { get; set; }
    public bool IsUploadDefined { get; set; }
}

public class BoxVariableConstraintResponse
{
    /// <summary>
    /// A null JObject leaves every field at its default, including a null Type.
    /// </summary>
    public BoxVariableConstraintResponse(JObject jObject)
    {
        if (jObject == null)
        {
            return;
        }

        // Type is assigned last, so after an exception it stays null, while any fields set before
        // the exception keep their values.
        try
        {
            var jType = jObject.Value<string>("Type");
            if (jType == "1")
            {
                // These values are read as int, so non-numeric text throws and is caught below.
                // For example, {"Type":"1","Max":"x"} leaves Max at 0 and Type null.
                Max      = jObject.Value<int>("Max");
                Min      = jObject.Value<int>("Min");
                TickSize = jObject.Value<int>("TickSize");
            }

            if (jType == "0")
            {
                // Regex wins over Values. A Regex token that is present and not JSON null is
                // taken, and Values is read only when Regex is missing or null.
                if (jObject["Regex"] != null && jObject["Regex"].Type != JTokenType.Null)
                {
                    Regex = jObject["Regex"].Value<string>();
                }
                else if (jObject["Values"] != null)
                {
                    Values = jObject["Values"].ToObject<List<string>>();
                }
            }

            Type = jType;
        }
        catch (Exception e)
        {
            // The raw constraint JSON is logged so the value that failed can be seen.
            Log.Warning(e, "Failed to parse variable constraint: {Constraint}", jObject.ToString());
        }
    }

    public int          Max      { get; set; }
    public int          Min      { get; set; }
    public int          TickSize { get; set; }
    public List<string> Values   { get; set; }
    public string       Regex    { get; set; }
    public string       Type     { get; set; }
}
