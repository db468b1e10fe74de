/*
 * Compares a list of design objects property by property through reflection. For each public
 * instance property, it reports either the one value that all objects share or every object's
 * value keyed by position. MultipleControlEditorBase uses the entries that have DifferingValues to
 * find which properties to clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

public static class ObjectComparer
{
    /// <summary>
    /// Exactly one of SingleValue or DifferingValues is filled for each property.
    /// </summary>
    public class PropertyComparisonResult
    {
        public string PropertyName { get; set; } = null!;
        public object? SingleValue { get; set; }
        public Dictionary<string, object?>? DifferingValues { get; set; }
    }

    public static List<PropertyComparisonResult> GetDifferences(List<DesignPropertyInfo> objects)
    {
        var results = new List<PropertyComparisonResult>();

        // Both a null list and a list of fewer than two objects raise MessageException.
        if (objects == null || objects.Count < 2)
        {
            throw new MessageException("You must provide at least two objects to compare.");
        }

        var objectType = objects[0].GetType();

        // Runtime types must match exactly, so a subclass mixed with its base class is rejected.
        if (objects.Any(o => o.GetType() != objectType))
        {
            throw new MessageException("All objects must be of the same type.");
        }

        var properties = objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var property in properties)
        {
            var values = objects.Select(o => property.GetValue(o)).ToArray();

            // Uses static object.Equals, so two nulls count as equal and reference types without
            // their own Equals are compared by reference.
            if (values.All(v => Equals(v, values[0])))
            {
                results.Add(new PropertyComparisonResult { PropertyName = property.Name, SingleValue = values[0] });
            }
            else
            {
                // When values differ, all objects are recorded, not only the odd ones: values 5,
                // 5, 7 give three entries.
                var differingValues = new Dictionary<string, object?>();
                for (int i = 0; i < objects.Count; i++)
                {
                    // Keys are 1-based, so the first object is "Object 1".
                    var key = $"Object {i + 1}";
                    differingValues[key] = values[i];
                }
                results.Add(new PropertyComparisonResult { PropertyName = property.Name, DifferingValues = differingValues });
            }
        }

        return results;
    }
}
