using System.Globalization;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.HUB.Common;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Core;

/// <summary>
/// Entry point for the dashboard runtime to start flows and run trigger functions; all calls go
/// through the static RuntimeApplicationData state.
/// </summary>
public sealed class ExternalFunctionManager
{
    internal ExternalFunctionManager()
    {
    }

    /// <summary>
    /// The trigger function run for one flow and that flow (StartFlowWithFunctionTriggerAsync): the function's
    /// flow trigger check starts only that flow.
    /// </summary>
    internal static readonly AsyncLocal<(string FunctionName, Guid FlowId)?> TriggeredFlow = new();

    /// <summary>
    /// Fire-and-forget start: every failure, including a missing flow manager or a bad ID, is
    /// logged and swallowed, so callers never see an exception.
    /// </summary>
    public void StartFlow(string flowId)
    {
        try
        {
            if (RuntimeApplicationData.FlowManager == null)
            {
                throw new InvalidOperationException("Flow manager not initialized");
            }

            // Guid.Parse throws FormatException on a bad or null ID before the TryParse check
            // below is reached; either way the catch block logs it.
            Guid.Parse(flowId);

            if (!Guid.TryParse(flowId, out var flowIdGuid))
            {
                throw new ArgumentException("Flow ID could not be parsed.");
            }

            RuntimeApplicationData.FlowManager.StartFlow(flowIdGuid, null, "userinterface");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Flow " + flowId + " could not be started.");
        }
    }
    /// <summary>
    /// Unlike StartFlow, this method throws to the caller when the flow manager is missing or the
    /// ID does not parse.
    /// </summary>
    public async Task StartFlowWithFunctionTriggerAsync(string flowId, string triggerFunctionName, Dictionary<string, object> parameters)
    {
        if (RuntimeApplicationData.FlowManager == null)
        {
            throw new InvalidOperationException("Flow manager not initialized");
        }

        if (!Guid.TryParse(flowId, out var flowIdGuid))
        {
            throw new ArgumentException("Flow ID could not be parsed.");
        }

        // The function path is taken only when a trigger name is given and the current
        // application's flow manager exists; otherwise the flow is started plainly as from the
        // user interface.
        if (!string.IsNullOrEmpty(triggerFunctionName) && RuntimeApplication.Current?.FlowManager != null)
        {
            await ExecuteFunctionAsync(flowIdGuid, triggerFunctionName, parameters).ConfigureAwait(false);
        }
        else
        {
            RuntimeApplicationData.FlowManager.StartFlow(flowIdGuid, null, "userinterface");
        }
    }
    
    /// <summary>
    /// Validation runs before values are built, so an invalid call throws ArgumentException and the
    /// script is never evaluated.
    /// </summary>
    private async Task ExecuteFunctionAsync(Guid flowId, string functionName, Dictionary<string, object> parameters)
    {
        var functionScript = RuntimeApplicationData.FunctionScriptCollection[functionName];
        if (functionScript == null)
        {
            throw new InvalidOperationException($"Function '{functionName}' not found.");
        }

        var scripEval = RuntimeApplication.Current?.ScriptEvaluator;
        if (scripEval == null)
        {
            throw new InvalidOperationException("ScriptEvaluator not initialized.");
        }

        // Validation sees only the primitive values without type coercion, so a text "5" for a
        // Number parameter is checked as text.
        ValidateParameters(functionScript, functionName, parameters);
        var parameterValues = BuildParameterValues(functionScript, parameters);
        // The function's flow trigger check starts the flow, which then runs its steps one after another; the
        // function's result does not continue it.
        TriggeredFlow.Value = (functionScript.Name, flowId);
        await scripEval.EvalFuncAsync(functionName, false, null, true, null, parameterValues).ConfigureAwait(false);
    }

    /// <summary>
    /// Validates parameters against function signature.
    /// </summary>
    private void ValidateParameters(FunctionScript functionScript, string functionName, Dictionary<string, object> parameters)
    {
        // Build parameter dictionary matching function signature
        var parameterDictionary = new Dictionary<string, object>();
        // Keys are copied into a case-insensitive dictionary so "Count" and "count" both match a
        // parameter; if the input holds keys that differ only in case, the copy throws
        // ArgumentException.
        var parametersDictionary = parameters != null 
            ? new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase) 
            : null;

        // Every declared parameter gets an entry, with null where none was given, so the signature
        // check can tell which ones are missing.
        foreach (var param in functionScript.Parameters)
        {
            // Get provided value or null
            if (parametersDictionary != null && parametersDictionary.TryGetValue(param.ParameterName, out var value))
            {
                // Convert to primitive for validation
                parameterDictionary[param.ParameterName] = ConvertToPrimitive(value);
            }
            else
            {
                // No value provided - set to null for validation
                parameterDictionary[param.ParameterName] = null;
            }
        }

        if (!functionScript.CheckFunctionParameters(parameterDictionary, out var message))
        {
            Log.Error($"Parameter validation failed for function '{functionName}': {message}");
            throw new ArgumentException($"{message} [Function={functionName}]");
        }
    }

    /// <summary>
    /// Builds parameter values array from parameters dictionary.
    /// </summary>
    private object[] BuildParameterValues(FunctionScript functionScript, Dictionary<string, object> parameters)
    {
        // Values are added in the order of functionScript.Parameters, because the evaluator takes
        // them by position, not by name; extra supplied keys are ignored.
        var parameterList = new List<object>();
        var parametersDictionary = parameters != null 
            ? new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase) 
            : null;
        
        foreach (var param in functionScript.Parameters)
        {
            if (parametersDictionary != null && parametersDictionary.TryGetValue(param.ParameterName, out var value))
            {
                // Convert value to primitive type first (handles JSON elements, JValue, etc.)
                var primitiveValue = ConvertToPrimitive(value);
                
                // Then coerce to match parameter type (e.g., string -> number, "true" -> boolean)
                var coercedValue = CoerceToParameterType(primitiveValue, param.ParameterType);
                parameterList.Add(coercedValue);
            }
            else
            {
                // No value provided - use default or null
                parameterList.Add(GetDefaultForType(param.ParameterType));
            }
        }

        return parameterList.ToArray();
    }

    /// <summary>
    /// Number defaults are boxed doubles, which keeps every numeric argument a double, for example
    /// a missing Number becomes 0.0.
    /// </summary>
    private object GetDefaultForType(FunctionScriptParameterType parameterType)
    {
        switch (parameterType)
        {
            case FunctionScriptParameterType.Number:
                return (double)0;
            case FunctionScriptParameterType.String:
                return string.Empty;
            case FunctionScriptParameterType.Boolean:
                return false;
            default:
                return null;
        }
    }
    
    /// <summary>
    /// Coerces a value to match the expected parameter type.
    /// Handles common type conversions (e.g., string to number, text to boolean).
    /// </summary>
    private object CoerceToParameterType(object value, FunctionScriptParameterType parameterType)
    {
        if (value == null)
        {
            return GetDefaultForType(parameterType);
        }

        switch (parameterType)
        {
            case FunctionScriptParameterType.Number:
                return CoerceToNumber(value);
                
            case FunctionScriptParameterType.String:
                return CoerceToString(value);
                
            case FunctionScriptParameterType.Boolean:
                return CoerceToBoolean(value);
                
            default:
                // Other types are returned as-is
                return value;
        }
    }

    /// <summary>
    /// Coerces a value to a number.
    /// </summary>
    private object CoerceToNumber(object value)
    {
        if (value == null)
            return (double)0;

        // Already a number
        if (value is double || value is int || value is long || value is float || value is decimal)
        {
            // Every numeric input becomes a double, for example int 3 becomes 3.0; the dynamic
            // cast does not change the boxed result.
            return Convert.ToDouble(value) as dynamic;
        }

        // Try parsing string
        if (value is string strValue)
        {
            // Invariant culture means "1.5" parses to 1.5 but "1,5" gives 15 (the comma is read as
            // a group separator); unparseable text becomes 0.
            if (double.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleResult))
            {
                return doubleResult as dynamic;
            }
            return (double)0;
        }

        // Try parsing boolean
        if (value is bool boolValue)
        {
            return boolValue ? (double)1 : (double)0;
        }

        // Fallback: try to parse object.ToString()
        if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
        {
            return result as dynamic;
        }

        return (double)0;
    }

    /// <summary>
    /// Coerces a value to a string.
    /// </summary>
    private object CoerceToString(object value)
    {
        if (value == null)
            return string.Empty;

        // Already a string
        if (value is string strValue)
        {
            return strValue as dynamic;
        }

        // Convert any other type to string
        return (value.ToString() ?? string.Empty) as dynamic;
    }

    /// <summary>
    /// Coerces a value to a boolean.
    /// </summary>
    private object CoerceToBoolean(object value)
    {
        if (value == null)
            return false;

        if (value is bool b)
            return b;

        // Try parsing string ("true"/"false" or "1"/"0")
        if (value is string s)
        {
            // bool.TryParse already accepts "true" and "false" in any case, so only "1" adds
            // something; "yes" or "0" yield false.
            if (bool.TryParse(s, out var parsed))
                return parsed;

            // Common aliases
            return s.Equals("1") || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        // Numeric 0 => false, any other number => true
        if (value is int i)
            return i != 0;

        if (value is long l)
            return l != 0;

        if (value is double d)
            return d != 0;

        // Fallback: try bool.TryParse on ToString()
        if (bool.TryParse(value.ToString(), out var result))
            return result;

        return false;
    }

    /// <summary>
    /// Converts a value to a primitive .NET type for the script evaluator.
    /// Handles Newtonsoft.Json.Linq.JValue, JsonElement, and other complex types.
    /// </summary>
    private object ConvertToPrimitive(object value)
    {
        if (value == null)
            return null;

        // Handle Newtonsoft.Json.Linq.JValue
        if (value is JValue jValue)
        {
            // The inner value is converted again so long and decimal payloads are narrowed like
            // any other value.
            return ConvertToPrimitive(jValue.Value);
        }

        // Handle JArray - convert to list recursively
        if (value is JArray jArray)
        {
            // Each item is a JToken; JValues unwrap, while other token kinds are returned as they
            // are.
            return jArray.Select(item => ConvertToPrimitive(item)).ToList();
        }

        // Handle JObject - convert to dictionary recursively
        if (value is JObject jObject)
        {
            var dict = new Dictionary<string, object>();
            foreach (var prop in jObject.Properties())
            {
                dict[prop.Name] = ConvertToPrimitive(prop.Value);
            }
            return dict;
        }

        // Handle json primitive types
        if (value is long l)
        {
            // Check if it fits in int range
            if (l >= int.MinValue && l <= int.MaxValue)
                return (int)l;
            // For values outside int range, return as double
            return (double)l;
        }

        if (value is decimal d)
            return (double)d;

        // Handle System.Text.Json.JsonElement
        if (value is JsonElement jsonElement)
        {
            // Placed after the long and decimal checks, which a JsonElement never matches.
            return ConvertJsonElementToPrimitive(jsonElement);
        }

        // Already a primitive type (double, string, bool) - return as-is
        return value;
    }

    /// <summary>
    /// Converts System.Text.Json.JsonElement to primitive .NET types.
    /// </summary>
    private object ConvertJsonElementToPrimitive(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.String:
                return element.GetString();

            case JsonValueKind.Number:
                // Try to get as int32 first
                if (element.TryGetInt32(out var intValue))
                    return intValue;
                // Try to get as int64
                if (element.TryGetInt64(out var longValue))
                    return (double)longValue;
                // Fallback to double
                return element.GetDouble();

            case JsonValueKind.True:
                return true;

            case JsonValueKind.False:
                return false;

            case JsonValueKind.Null:
            case JsonValueKind.Undefined:
                return null;

            case JsonValueKind.Array:
                // Recursively convert JSON array to list
                var list = new List<object>();
                foreach (var item in element.EnumerateArray())
                {
                    list.Add(ConvertJsonElementToPrimitive(item));
                }
                return list;

            case JsonValueKind.Object:
                // Recursively convert JSON object to dictionary
                var dict = new Dictionary<string, object>();
                foreach (var prop in element.EnumerateObject())
                {
                    dict[prop.Name] = ConvertJsonElementToPrimitive(prop.Value);
                }
                return dict;

            default:
                // Fallback: return raw text representation
                return element.GetRawText();
        }
    }

    /// <summary>
    /// These only set shared static fields; nothing here reconnects MQTT.
    /// </summary>
    public void SetMqttState(bool state)
    {
        RuntimeApplicationData.HubMqttEnabled = state;
    }

    public void SetMqttBrokerPort(int port)
    {
        RuntimeApplicationData.HubMqttPort = port;
    }
}
