using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    internal static class DragDataExtensions
    {
        /// <summary>
        /// Files arrive as one '|'-separated string in Value1; empty segments are dropped. Returns
        /// an empty array, never null.
        /// </summary>
        public static string[] GetFileList(this DragData value) 
        {
            if (value != null && value.Type == DragDataTypes.Files && value.Value1.IsNotNullOrEmpty())
            {
                return value.Value1.Split('|', StringSplitOptions.RemoveEmptyEntries);
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Which field holds the type name depends on the drag type. An empty result is normalised
        /// to null.
        /// </summary>
        public static string GetControlTypeName(this DragData value) 
        {
            string value2 = null;
            if (value != null)
            {
                if (value.Type == DragDataTypes.Control)
                {
                    value2 = value.Value1;
                } 
                else if (value.Type == DragDataTypes.Data 
                    || value.Type == DragDataTypes.Query 
                    || value.Type == DragDataTypes.Variable)
                {
                    value2 = value.Value2;
                }
                else if (value.Type == DragDataTypes.Screen)
                {
                    value2 = value.Value2;
                }
                else if (value.Type == DragDataTypes.Resource)
                {
                    value2 = value.Value3;
                }
            }

            if (!value2.IsNullOrEmpty())
            {
                return value2;
            }

            return null;
        }

        /// <summary>
        /// Compares Value2 to the enum member name, case-sensitively. Value1 must also be
        /// non-empty.
        /// </summary>
        public static bool IsResourceOfType(this DragData value, DragDataResourceTypes resourceType) 
        {
            if (value != null && value.Type == DragDataTypes.Resource && value.Value1.IsNotNullOrEmpty())
            {
                return value.Value2?.Equals(resourceType.ToString()) ?? false;
            }

            return false;
        }
    }
}
