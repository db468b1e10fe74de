/*
 * Turns a JsonElement into a plain value: true or false as bool, a number as int when it fits
 * Int32 and otherwise as double, a string as string, and any other kind as its ToString text.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obdenix.HUB.Common.Extensions;

public static class JsonElementExtensions
{
    public static object ConvertToParameterValue(this JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.False => element.GetBoolean(),
            JsonValueKind.True => element.GetBoolean(),
            JsonValueKind.Number => element.TryGetInt32(out var integer) ? (object)integer : element.GetDouble(),
            JsonValueKind.String => element.GetString(),
            _ => element.ToString()
        };
    }
}
