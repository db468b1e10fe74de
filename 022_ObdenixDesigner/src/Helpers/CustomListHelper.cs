/*
 * Generates sample script text for custom-list functions and converts property type definitions to
 * and from JSON. Both snippet builders name arguments as p{n}_{name}, with each name passed
 * through ConvertHelper.ConvertToValidName. The JSON pair uses identical serializer options, so
 * FromJson reads what ToJson writes.
 */
using Obdenix.ExtensionKit;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text;

namespace Obdenix.Designer.Helpers
{
    internal static class CustomListHelper
    {
        /// <summary>
        /// Produces only the argument tail without the call prefix. Two inputs give
        /// "p1_&lt;name1&gt;, p2_&lt;name2&gt;)" and no inputs give just ")".
        /// </summary>
        public static string CreateSampleCallSnippetAfterCaret(string dataName, CustomListFunctionDefinition function)
        {
            var result = new StringBuilder();
            for (var i = 0; i < function.InputParameters.Count; i++)
            {
                var parameter = function.InputParameters[i];
                var parameterName = $"p{i + 1}_{ConvertHelper.ConvertToValidName(parameter.Name ?? string.Empty)}";
                result.Append(parameterName);
                if (i < function.InputParameters.Count - 1)
                {
                    result.Append(", ");
                }
            }

            result.Append(")");
            return result.ToString();
        }

        public static string CreateSampleCall(string dataName, CustomListFunctionDefinition function)
        {
            var result = new StringBuilder();
            // Without return values, the call itself starts the snippet. Otherwise each return
            // value first gets a -- comment line with its description, and then a local r1, r2,
            // ... assignment receives the call.
            if (function.ReturnParameters.Count == 0)
            {
                result.AppendLine($"data.{dataName}.{function.Name}(");
            }
            else
            {
                for (var i = 0; i < function.ReturnParameters.Count; i++)
                {
                    var parameter = function.ReturnParameters[i];
                    var parameterName = $"r{i + 1}";
                    result.Append("-- ");
                    result.Append(parameterName);
                    if (!string.IsNullOrEmpty(parameter.Description))
                    {
                        result.Append(" - ").Append(parameter.Description);
                    }

                    result.AppendLine();
                }

                result.Append("local ");
                for (var i = 0; i < function.ReturnParameters.Count; i++)
                {
                    result.Append($"r{i + 1}");
                    if (i < function.ReturnParameters.Count - 1)
                    {
                        result.Append(", ");
                    }
                }

                result.AppendLine($" = data.{dataName}.{function.Name}(");
            }

            for (var i = 0; i < function.InputParameters.Count; i++)
            {
                var parameter = function.InputParameters[i];
                var parameterName = $"p{i + 1}_{ConvertHelper.ConvertToValidName(parameter.Name ?? string.Empty)}";
                // Each input goes on its own indented line followed by " -- ". The type and
                // description follow only when a description exists, so the type is omitted for
                // undocumented inputs.
                result.Append("   ");
                result.Append(parameterName);
                if (i < function.InputParameters.Count - 1)
                {
                    result.Append(",");
                }
                result.Append(" -- ");
                if (!string.IsNullOrEmpty(parameter.Description))
                {
                    result.Append(parameter.Type).Append(" - ").Append(parameter.Description);
                }

                result.AppendLine();
            }

            // Example: one return value and one input give the lines "-- r1", "local r1 =
            // data.<dataName>.<function>(", "   p1_<name> -- " and ")".
            result.AppendLine(")");
            return result.ToString();
        }

        public static string ToJson(CustomListPropertyTypeDefinition? value)
        {
            // A null definition is serialized as TypeDefinition.String.
            var v = value ?? TypeDefinition.String;
            value ??= v;
            return JsonSerializer.Serialize(v, CreateSerializerOptions());
        }

        public static CustomListPropertyTypeDefinition? FromJson(string json)
        {
            // JSON members with no matching property are skipped; malformed JSON makes
            // JsonSerializer throw, and a JSON null yields null.
            return JsonSerializer.Deserialize<CustomListPropertyTypeDefinition>(json, CreateSerializerOptions());
        }
        
        private static JsonSerializerOptions CreateSerializerOptions()
        {
            // A new options instance is created on every call; null properties are left out when
            // writing.
            return new JsonSerializerOptions
            {
                UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
        }
    }
}
