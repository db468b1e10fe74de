/*
 * Pulls payload fields out of drag data by its Type, since each drag kind stores its content in a
 * different one of Value1, Value2 and Value3.
 */
using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    internal static class DragDataExtensions
    {
        public static string[] GetFileList(this DragData value) 
        {
            if (value != null && value.Type == DragDataTypes.Files && value.Value1.IsNotNullOrEmpty())
            {
                // Value1 holds a pipe-separated list; empty entries are dropped, so a||b yields
                // two paths. Every other case returns an empty array, never null.
                return value.Value1.Split('|', StringSplitOptions.RemoveEmptyEntries);
            }

            return Array.Empty<string>();
        }

        public static string GetControlTypeName(this DragData value) 
        {
            string controlTypeName = null;
            if (value != null)
            {
                if (value.Type == DragDataTypes.Control)
                {
                    controlTypeName = value.Value1;
                } 
                else if (value.Type == DragDataTypes.Data 
                    || value.Type == DragDataTypes.Query 
                    || value.Type == DragDataTypes.Variable)
                {
                    controlTypeName = value.Value2;
                }
                else if (value.Type == DragDataTypes.Screen)
                {
                    controlTypeName = value.Value2;
                }
                else if (value.Type == DragDataTypes.Resource)
                {
                    controlTypeName = value.Value3;
                }
            }

            // An empty field from a matched type is turned into null, the same result as an
            // unmatched type or a null drag.
            if (!controlTypeName.IsNullOrEmpty())
            {
                return controlTypeName;
            }

            return null;
        }

        public static bool IsResourceOfType(this DragData value, DragDataResourceTypes resourceType) 
        {
            if (value != null && value.Type == DragDataTypes.Resource && value.Value1.IsNotNullOrEmpty())
            {
                // The enum name is compared case-sensitively with Value2, and a non-empty Value1
                // is required before the comparison is made.
                return value.Value2?.Equals(resourceType.ToString()) ?? false;
            }

            return false;
        }
    }
}
