/*
 * WPF value converters for the designer's package explorer and device views. They turn bound
 * values into a Visibility, a Color, a Thickness, an icon key string or a bool. The inputs are
 * object types, tree items, brushes and panels, device states, roles and edge types. Each class
 * exposes a shared static Instance for use from XAML, and each throws from ConvertBack, so these
 * bindings work one way only. The position-to-margin converter differs from the rest: it walks the
 * visual tree, measures live elements, and also writes a margin onto a text block while it
 * converts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Expects a multi-binding of exactly two values: the current Visibility first, then the object
    /// whose runtime type is tested.
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class ObjectToVisibilityMultiConverter : IMultiValueConverter
    {
        public static ObjectToVisibilityMultiConverter Instance = new ObjectToVisibilityMultiConverter();

        /// <summary>This converts a given object to a Visibility.
        /// Most objects will keep the Visibility passed as first value, unless you pass a type in the parameter
        /// similar to "name of type" which will then return a Visibility.Collapsed.
        /// For example, if you have the string "Hello" and pass parameter = "String", you will get Visibility.Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility currentVisibility;

            // Any other shape of input gives Collapsed. This includes a wrong count or a first
            // value that is not a Visibility, so the element is hidden rather than left at its own
            // visibility.
            if (values != null && values.Length == 2 && values[0] is Visibility)
            {
                currentVisibility = (Visibility)values[0];
                // A null second value falls through to the final Collapsed, not to the passed-in
                // visibility.
                if (values[1] != null)
                {
                    try
                    {
                        var type = values[1].GetType().Name;

                        // The match is on the short type name, split on commas without trimming.
                        // "String,Int32" hides a string, but "String, Int32" never matches Int32
                        // because of the leading space. A null or non-string parameter makes the
                        // chain null, and "== true" then keeps the current visibility.
                        if ((parameter as string)?.Split([','], StringSplitOptions.RemoveEmptyEntries).Contains(type) == true)
                        {
                            return Visibility.Collapsed;
                        }

                        return currentVisibility;
                    }
                    catch
                    {
                    }
                }
            }

            // Reached for rejected input and also when the try block throws.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(Color))]
    public class PackageExplorerBrushToColorConverter : IMultiValueConverter
    {
        public static PackageExplorerBrushToColorConverter Instance = new PackageExplorerBrushToColorConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameter "1" asks for the shadow variant, which keeps the chosen RGB but sets alpha
            // to 0. For example, #FF336699 becomes #00336699.
            var isShadowColor = parameter?.ToString() == "1";
            if (values[1] is not StackPanel parent)
            {
                return Colors.Transparent;
            }

            // The result is transparent unless some child other than a StackPanel named
            // "ShadowsPanel" is visible, so the shadow panel alone never makes the row count as
            // shown. The Cast requires every child to be a FrameworkElement.
            var isChildVisible = parent.Children.Cast<FrameworkElement>()
                .Where(child => child is not StackPanel || child.Name != "ShadowsPanel")
                .Any(child => child.Visibility == Visibility.Visible);
            if (!isChildVisible)
            {
                return Colors.Transparent;
            }

            if (values[0] is not SolidColorBrush brush)
            {
                return Colors.Transparent;
            }

            Color color;
            // Priority order: a non-transparent Border background wins. Otherwise a transparent
            // brush falls back to white, and any other brush keeps its own color.
            if (values[2] is Border { Background: SolidColorBrush backgroundBrush } && backgroundBrush.Color != Colors.Transparent)
            {
                color = backgroundBrush.Color;
            }
            else if (brush.Color == Colors.Transparent)
            {
                color = Colors.White;
            }
            else
            {
                color = brush.Color;
            }

            return isShadowColor
                ? Color.FromArgb(0, color.R, color.G, color.B)
                : color;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PackageExplorerClearFilterToVisibilityMultiConverter : IMultiValueConverter
    {
        public static PackageExplorerClearFilterToVisibilityMultiConverter Instance = new PackageExplorerClearFilterToVisibilityMultiConverter();
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a non-null string with non-whitespace content counts, so "   " leaves the clear
            // button collapsed.
            var hasSearchText = values[0] is string { } text and { } && !string.IsNullOrWhiteSpace(text);
            // The filters must arrive as a List<string>. Another collection type, or an empty
            // list, counts as no active filter.
            var isChecked = values[1] is List<string> filters && filters.Any();

            return hasSearchText || isChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }

    public class PackageExplorerDataTreeViewItemContextMenuConverter : IValueConverter
    {
        public static PackageExplorerDataTreeViewItemContextMenuConverter Instance = new PackageExplorerDataTreeViewItemContextMenuConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Get the name of this item
            var parameterName = ResourcesHelper.GetValue("_General_Data_1_2");
            // A non-empty converter parameter replaces the default node name taken from resources.
            if (parameter != null && parameter.ToString().IsNotNullOrEmpty())
            {
                parameterName = parameter.ToString();
            }

            switch (value)
            {
                case TreeViewNodeItem item when item.Name == parameterName:
                    return Visibility.Visible;
                case TreeViewLeafItem item when item.Name == parameterName:
                    return Visibility.Visible;
            }

            // Hidden rather than Collapsed, so a non-matching item keeps its layout space.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(double), typeof(Thickness))]
    public class PackageExplorerPositionToMarginConverter : IMultiValueConverter
    {
        public static PackageExplorerPositionToMarginConverter Instance = new PackageExplorerPositionToMarginConverter();
        /// <summary>
        /// Computes a left margin that pushes content to the right edge of the visible part of the
        /// enclosing ScrollViewer, leaving room for the trailing icons and buttons.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs at least two values, with the element to position at index 1. Otherwise, or
            // without a ScrollViewer above it, no margin is applied.
            if (values.Length < 2 ||
                values[1] is not FrameworkElement parent)
            {
                return new Thickness(0);
            }

            // Find the parent ScrollViewer
            var scrollViewer = FindAncestor<ScrollViewer>(parent);
            if (scrollViewer == null)
            {
                return new Thickness(0);
            }

            // Both lookups start above parent itself, because FindAncestor begins with the visual
            // parent.
            var iconImage = FindAncestor<StackPanel>(parent).GetChild<DisplayImageOrIcon>();
            var textBlock = FindAncestor<Grid>(parent).GetChild<HighlightingTextBlock>();

            // The icon's position relative to the ScrollViewer, plus its width, gives its right
            // edge in viewport coordinates.
            var iconPos = iconImage.TransformToAncestor(scrollViewer)
                .Transform(new Point(0, 0));

            var iconRightEdge = iconPos.X + iconImage.ActualWidth;

            var textPos = textBlock.TransformToAncestor(scrollViewer)
                .Transform(new Point(0, 0));

            var value = 0.0;
            var childrenControl = (parent as StackPanel)?.Children;
            if (childrenControl != null)
            {
                // Sums the widths of the ValriMexIcon and ValriMexButton children that still
                // occupy space; Collapsed children are skipped. A zero ActualWidth, meaning not
                // yet measured, falls back to Width, and an unset Width (NaN) counts as 0. Two
                // buttons of 20 and 24 give 44.
                foreach (UIElement child in childrenControl)
                {
                    if (child.Visibility != Visibility.Visible && child.Visibility != Visibility.Hidden)
                    {
                        continue;
                    }

                    if (child is ValriMexIcon || child is ValriMexButton)
                    {
                        if (child is FrameworkElement item)
                        {
                            var controlWidth = item.ActualWidth == 0 ? item.Width : item.ActualWidth;
                            if (double.IsNaN(controlWidth))
                            {
                                controlWidth = 0;
                            }

                            value += controlWidth;
                        }
                    }
                }
            }

            if (double.IsNaN(value))
            {
                value = 0;
            }

            // When the view is scrolled fully right, which includes the case where both values are
            // 0 because there is nothing to scroll, the text block's right margin is set to the
            // summed width. Its other sides are kept. This changes the element as a side effect of
            // conversion.
            if (scrollViewer.HorizontalOffset == scrollViewer.ScrollableWidth)
            {
                var defaultMargins = textBlock.Margin;
                textBlock.Margin = new Thickness(defaultMargins.Left, defaultMargins.Top, value, defaultMargins.Bottom);
            }

            var viewportWidth = scrollViewer.ViewportWidth;
            // Viewport 300, icon right edge 120 and summed width 44 give 300 - 120 - 50 = 130. The
            // extra 6 is a fixed gap. A narrow viewport can make the result negative.
            var spaceOnRight = viewportWidth - iconRightEdge - (value + 6);

            return new Thickness(spaceOnRight, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Climbs visual parents starting from the child's parent and returns the first of type T,
        /// or null once the root is passed.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject child)
            where T : DependencyObject
        {
            while (true)
            {
                var parent = VisualTreeHelper.GetParent(child);

                if (parent == null)
                {
                    return null;
                }

                if (parent is T o)
                {
                    return o;
                }

                child = parent;
            }
        }
    }

    public class PackageExplorerScriptTreeViewItemContextMenuConverter : IValueConverter
    {
        public static PackageExplorerScriptTreeViewItemContextMenuConverter Instance = new PackageExplorerScriptTreeViewItemContextMenuConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Get the name of this item
            var parameterName = ResourcesHelper.GetValue("PackageHelper_Scripts");
            if (parameter != null && parameter.ToString().IsNotNullOrEmpty())
            {
                parameterName = parameter.ToString();
            }

            switch (value)
            {
                // The "Flows" check runs before the name match, so it wins. The parent's children
                // include the item itself, so an item named "Flows" is also collapsed.
                case TreeViewBaseItem item:
                    // If the parent has a child called 'Flows', hide the upper context menu node for script
                    if (item.Parent?.Children?.OfType<TreeViewBaseItem>().Any(child => child.Name == "Flows") == true)
                    {
                        return Visibility.Collapsed;
                    }

                    if (item.Name == parameterName)
                    {
                        return Visibility.Visible;
                    }

                    break;
            }

            // Values that are not a TreeViewBaseItem, and names that do not match, are collapsed.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(ObdenixDeviceStates), typeof(string))]
    public class ObdenixDeviceManageStatusToIconConverter : IValueConverter
    {
        public static ObdenixDeviceManageStatusToIconConverter Instance = new ObdenixDeviceManageStatusToIconConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The exact type check accepts only a boxed ObdenixDeviceStates. Anything else,
            // including null, gets the cross icon key.
            if (value != null && value.GetType() == typeof(ObdenixDeviceStates))
            {
                switch ((ObdenixDeviceStates)value)
                {
                    case ObdenixDeviceStates.Querying:
                        return "pb_icon_time";
                    case ObdenixDeviceStates.Running:
                    case ObdenixDeviceStates.ResponseAwaited:
                        return "pb_icon_status_check";
                    // Failed and any state not listed above share the cross icon.
                    case ObdenixDeviceStates.Failed:
                    default:
                        return "pb_icon_status_cross";
                }
            }
            else
            {
                return "pb_icon_status_cross";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Enables what needs a reachable device: true for the states Running and ResponseAwaited,
    /// false for any other state or value.
    /// </summary>
    [ValueConversion(typeof(ObdenixDeviceStates), typeof(bool))]
    public class ObdenixDeviceStatesToBoolConverter : IValueConverter
    {
        public static ObdenixDeviceStatesToBoolConverter Instance = new ObdenixDeviceStatesToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ObdenixDeviceStates.Running || value is ObdenixDeviceStates.ResponseAwaited;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(object), typeof(bool))]
    public class ObdenixDeviceStatesAndRoleToBoolConverter : IMultiValueConverter
    {
        public static ObdenixDeviceStatesAndRoleToBoolConverter Instance = new ObdenixDeviceStatesAndRoleToBoolConverter();
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The role gate applies only when the first value is a Role. That Role must then have
            // CanManageLogs and the parameter must be the string "logs"; otherwise the answer is
            // false whatever the state. A non-Role first value, such as null, skips the gate.
            // Running then gives true, but a role without CanManageLogs with Running gives false.
            if (values.Length > 0 && values[0] is Role role)
            {
                if (!((string)parameter == "logs" && role.CanManageLogs))
                {
                    return false;
                }
            }

            // Past the role gate, only Running or ResponseAwaited enable the control. A missing or
            // non-state second value gives false.
            if (values.Length > 1 && values[1] is ObdenixDeviceStates state)
            {
                if (state is ObdenixDeviceStates.Running || state is ObdenixDeviceStates.ResponseAwaited)
                {
                    return true;
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(ObdenixEdgeType), typeof(Visibility))]
    public class ObdenixEdgeTypeToVisibilityConverter : IValueConverter
    {
        public static ObdenixEdgeTypeToVisibilityConverter Instance = new ObdenixEdgeTypeToVisibilityConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parse ignores case, so "edge1" matches Edge1. A null or unparseable parameter
            // becomes Unknown, which then shows the element only for an Unknown value.
            if (!Enum.TryParse(parameter as string, true, out ObdenixEdgeType edgeTypeParameter))
            {
                edgeTypeParameter = ObdenixEdgeType.Unknown;
            }

            ObdenixEdgeType edgeTypeValue;
            if (value is ObdenixEdgeType typeValue)
            {
                edgeTypeValue = typeValue;
            }
            else
            {
                // A value that is not a ObdenixEdgeType, including null, is treated as Edge1. The
                // element is visible only when the parameter is Edge1.
                return edgeTypeParameter == ObdenixEdgeType.Edge1 ? Visibility.Visible : Visibility.Collapsed;
            }

            // For example, parameter "Edge2" with value Edge2 gives Visible, while parameter
            // "Edge2" with value Edge1 gives Collapsed.
            return edgeTypeParameter == edgeTypeValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
