/*
 * Presents one OPC UA node attribute as a read-only string property for a property grid, grouped
 * and ordered by the category and order passed in. GetValue turns the raw attribute value into
 * display text: NodeClass by enum parsing, BrowseName by its QualifiedName name, and ranks, access
 * levels, write masks and event notifiers by GetTextForValue. That method maps numbers to constant
 * names through a static cache that is built on first use for each type.
 */
using Opc.Ua;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.Core
{
    internal class OpcUANodePropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Maps each type name to a table of number-to-constant-name pairs. It is shared by every
        /// descriptor and filled lazily by GetTextForValue, and only non-empty tables are stored.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<int, string>> _typeValueMap = new Dictionary<string, Dictionary<int, string>>();

        public OpcUANodeProperty NodeProperty { get; }
        public override bool IsReadOnly { get; } = true;
        public override Type PropertyType { get; } = typeof(string);
        public override Type ComponentType { get; } = typeof(OpcUANodeObject);



        /// <summary>
        /// The base gets no attributes; AttributeArray is set afterwards, so the grid sees only the
        /// category and order attributes.
        /// </summary>
        public OpcUANodePropertyDescriptor(OpcUANodeProperty nodeProperty, string category, int order) : base(nodeProperty.Name, null)
        {
            NodeProperty = nodeProperty;
            var attributes = new List<Attribute>();
            attributes.Add(new CategoryAttribute(category));
            attributes.Add(new PropertyOrderAttribute(order));
            AttributeArray = attributes.ToArray();
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {

            // This is the fallback text for every branch that does not return early; a null Value
            // gives an empty string.
            var value = NodeProperty.Value?.ToString() ?? string.Empty;
            if (NodeProperty.Name == "NodeClass")
            {
                // TryParse accepts a member name or numeric text; if it fails, the raw text is
                // returned at the end.
                if (Enum.TryParse(value, out NodeClass nodeClass))
                    return nodeClass.ToString();
            }
            else if (NodeProperty.Name == "BrowseName")
            {
                // Any other value type falls through to its ToString text.
                if (NodeProperty.Value is QualifiedName qualifiedName)
                    return qualifiedName.Name;
            }
            else if (NodeProperty.Name == "ValueRank")
            {
                return GetTextForValue(nameof(ValueRanks), NodeProperty.Value);
            }
            else if (NodeProperty.Name == "AccessLevel")
            {
                return GetTextForValue(nameof(AccessLevels), NodeProperty.Value);
            }
            else if (NodeProperty.Name == "UserAccessLevel")
            {
                // The user-specific variants reuse the same table as their non-user counterparts,
                // so equal numbers show the same names.
                return GetTextForValue(nameof(AccessLevels), NodeProperty.Value);
            }
            else if (NodeProperty.Name == "WriteMask")
            {
                return GetTextForValue(nameof(AttributeWriteMask), NodeProperty.Value);
            }
            else if (NodeProperty.Name == "UserWriteMask")
            {
                return GetTextForValue(nameof(AttributeWriteMask), NodeProperty.Value);
            }
            else if (NodeProperty.Name == "EventNotifier")
            {
                return GetTextForValue(nameof(EventNotifiers), NodeProperty.Value);
            }

            return value;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override string ToString()
        {
            return NodeProperty?.Name ?? base.ToString();
        }



        /// <summary>
        /// Returns the constant name that matches value within the named type, or the value's own
        /// text when no name matches or the lookup fails.
        /// </summary>
        private static string GetTextForValue(string typeName, object value)
        {
            // Do we have to build the dictionary?
            if (!_typeValueMap.ContainsKey(typeName))
            {
                // Create the dictionary
                var values = new Dictionary<int, string>();
                if (typeName.Equals(nameof(EventNotifiers), StringComparison.OrdinalIgnoreCase))
                {
                    // Collects public const fields, inherited ones included. Add needs distinct
                    // numbers, so two constants with the same value throw ArgumentException
                    // outside the try below.
                    typeof(EventNotifiers).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                        .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .ForEach(fi => values.Add(Convert.ToInt32(fi.GetValue(null)), fi.Name));
                }
                else if (typeName.Equals(nameof(AccessLevels), StringComparison.OrdinalIgnoreCase))
                {
                    typeof(AccessLevels).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                        .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .ForEach(fi => values.Add(Convert.ToInt32(fi.GetValue(null)), fi.Name));
                }
                else if (typeName.Equals(nameof(ValueRanks), StringComparison.OrdinalIgnoreCase))
                {
                    typeof(ValueRanks).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                        .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .ForEach(fi => values.Add(Convert.ToInt32(fi.GetValue(null)), fi.Name));
                }
                // Special case: Enum's property WriteMask and UserWriteMask use a different type
                else if (typeName.Equals(nameof(AttributeWriteMask), StringComparison.OrdinalIgnoreCase))
                {
                    // Names and values are paired by index because both arrays come back in the
                    // same order. Cast<uint> unboxes each value, which needs uint as the enum's
                    // underlying type.
                    var names = Enum.GetNames(typeof(AttributeWriteMask));
                    var enumValues = Enum.GetValues(typeof(AttributeWriteMask)).Cast<uint>().ToArray();
                    for (var j = 0; j < enumValues.Length; j++)
                        values.Add(Convert.ToInt32(enumValues[j]), names[j]);
                }

                // Only add non-empty dictionaries...
                if ((values?.Count ?? 0) > 0)
                {
                    // An unknown type name stores nothing, so the indexer below throws
                    // KeyNotFoundException and the catch turns it into the raw-text fallback.
                    _typeValueMap.Add(typeName, values);
                }
            }

            // Try to get the text and return it...
            try
            {
                // A null value converts to 0 and is looked up as 0. Non-numeric text throws
                // FormatException and drops to the fallback.
                var i = Convert.ToInt32(value);
                if (_typeValueMap[typeName].TryGetValue(i, out var str))
                    return str;
            }
            catch { } // ignored

            return value?.ToString() ?? string.Empty;
        }
    }
}
