/*
 * Shapes the JSON written for global function parameters and their constraints. While contracts
 * are built, this Newtonsoft contract resolver attaches ShouldSerialize predicates. The flag and
 * type fields that steer the output are never written, and only the constraint fields that match
 * the constraint's type appear. Properties of all other types keep the default behaviour.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obdenix.HUB.Public.Api.Models.Responses.Box;

namespace Obdenix.HUB.Public.Api.Core.ActionResponseResolvers;

/// <summary>
///   Class for properly resolving properties of global function
///   constraint parameters on state variables.
/// </summary>
public class GlobalFunctionsResponseResolver : DefaultContractResolver
{
    /// <inheritdoc />
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var prop = base.CreateProperty(member, memberSerialization);

        // Cases match on the resolved JSON property name, so they hold only while no naming
        // strategy renames these properties.
        if (prop.DeclaringType == typeof(BoxGlobalFunctionParameter))
        {
            switch (prop.PropertyName)
            {
                case "Constraint":
                    prop.ShouldSerialize = instance =>
                    {
                        var f = (BoxGlobalFunctionParameter)instance;
                        return f.UseConstraint;
                    };

                    break;
                case "UseConstraint":
                    prop.ShouldSerialize = _ => false;
                    break;
            }
        }

        if (prop.DeclaringType == typeof(BoxGlobalFunctionConstraint))
        {
            switch (prop.PropertyName)
            {
                case "UseConstraint":
                case "Type":
                    prop.ShouldSerialize = _ => false;
                    break;
                case "Max":
                case "Min":
                case "TickSize":
                    prop.ShouldSerialize = instance =>
                    {
                        var f = (BoxGlobalFunctionConstraint)instance;
                        // Type is matched case-insensitively by substring, so "Number" or
                        // "numberRange" both expose Max, Min and TickSize. Type must be non-null
                        // when an instance is serialized.
                        return f.Type.ToLowerInvariant().Contains("number");
                    };
                    break;
                case "Values":
                    prop.ShouldSerialize = instance =>
                    {
                        var f = (BoxGlobalFunctionConstraint)instance;
                        return f.Type.ToLowerInvariant().Contains("string");
                    };
                    break;
            }
        }

        return prop;
    }
}
