/*
 * Reads visibility, fixed state, a display label and an icon for a designer control from its
 * Model, which is used only when it is a ControlInfo. The flag methods return false for a null
 * control or any other model. The label and icon methods call ThrowIfNull on the control first,
 * then fall back to the control's type name or to null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    internal static class DesignerControlExtensions
    {
        public static bool IsVisible(this DesignerControl value) 
        {
            if (value != null)
            {
                ControlInfo value_ = value.Model as ControlInfo;
                return value_?.Visibility ?? false;
            }

            return false;
        }

        public static bool IsFixed(this DesignerControl value) 
        {
            if (value != null)
            {
                ControlInfo value_ = value.Model as ControlInfo;
                if (value_?.Fixed ?? false)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsParentFixed(this DesignerControl value) 
        {
            if (value != null)
            {
                // Delegates the search to GetParentOfBaseType with IsFixed as the predicate, so
                // the result depends only on whether that call returns a match.
                if (value.GetParentOfBaseType<DesignerControl>(dc => dc.IsFixed()) != null)
                {
                    return true;
                }
            }

            return false;
        }

        public static string GetDisplayName(this DesignerControl value) 
        {
            value.ThrowIfNull(nameof(value));
            ControlInfo value_ = value.Model as ControlInfo;

            // Inherited DisplayName attributes on the model type count; with no ControlInfo model
            // the null-conditional chain yields null and the type-name fallback below applies.
            DisplayNameAttribute displayNameAttribute = (DisplayNameAttribute) 
                            (value_?.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), true)?
                            .Cast<DisplayNameAttribute>().FirstOrDefault());
            string displayName = displayNameAttribute?.DisplayName;
            if (displayName == null)
            {
                // Replace strips every occurrence of Item, so a class named TextBoxItem yields
                // TextBox.
                displayName = value.GetType().Name.Replace("Item", string.Empty);
            }

            if (value_ == null)
            {
                return displayName;
            }

            var displayInBracket = value_.GetDisplayNameInBracket();
            displayName = $"{displayName} {displayInBracket}";
            
            // Only bracketed suffixes send the combined text through CheckTextLength with a limit
            // of 25; other suffixes are returned at full length.
            if (displayInBracket.StartsWith("[") && displayInBracket.EndsWith("]"))
            {
                displayName = ControlInfoExtensions.CheckTextLength(displayName, 25);
            }
            
            return displayName;
        }

        public static string GetDisplayIcon(this DesignerControl value) 
        {
            value.ThrowIfNull(nameof(value));
            ControlInfo value_ = value.Model as ControlInfo;    
            if (value_ == null)
            {
                return null;
            }

            return value_.GetType().GetDisplayIcon();
        }
    }
}
