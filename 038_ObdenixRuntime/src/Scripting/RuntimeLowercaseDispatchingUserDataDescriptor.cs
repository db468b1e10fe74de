/*
 * Extends the lowercase dispatching descriptor with script name aliases and value conversions.
 * Reading isexecuting is redirected to an Executing member, and a Visibility value read from it is
 * turned into a boolean. Writes to isvisible, strokethickness and isexecuting convert script
 * booleans, numbers or strings into Visibility or Thickness values. Each hook compares the
 * lowercased index name. When it handles the case, it fills its out values and returns true;
 * otherwise it returns false with null outputs.
 */
using System;
using System.Reflection;
using System.Windows;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    internal class RuntimeLowercaseDispatchingUserDataDescriptor : LowercaseDispatchingUserDataDescriptor
    {
        public RuntimeLowercaseDispatchingUserDataDescriptor(DispatchingUserDataDescriptor descriptor)
            : base(descriptor)
        {
        }

        protected override bool TryHandleIndexSpecialCase(Script script, object obj, string indexName,
            IMemberDescriptor descriptor, out IMemberDescriptor newDescriptor)
        {
            // A null name compares as empty, and ToLowerInvariant makes the match
            // case-insensitive, so IsExecuting and ISEXECUTING both hit. The lookup of Executing
            // is ordinal, so the member must exist with exactly that casing or a
            // ScriptRuntimeException is thrown.
            if ((indexName?.ToLowerInvariant() ?? string.Empty) == "isexecuting")
            {
                newDescriptor = Members.GetOrDefault("Executing", StringComparison.Ordinal)
                    ?? throw new ScriptRuntimeException("Unable to retrieve descriptor for 'Executing'.");

                return true;
            }

            newDescriptor = null;
            return false;
        }

        protected override bool TryHandleIndexValueSpecialCase(Script script, object obj, string indexName,
            IMemberDescriptor descriptor, DynValue value, out DynValue newValue)
        {
            // Only a Visibility boxed as user data is converted: Visible becomes true, and
            // Collapsed or Hidden become false. Any other value is left unconverted.
            if ((indexName?.ToLowerInvariant() ?? string.Empty) == "isexecuting"
                && value != null && (value.Type == DataType.UserData) && (value.UserData.Object is Visibility visibility))
            {
                newValue = DynValue.NewBoolean(visibility == Visibility.Visible);

                return true;
            }

            newValue = null;
            return false;
        }

        protected override bool TryHandleSetIndexSpecialCase(Script script, object obj, string indexName,
            DynValue value, IMemberDescriptor descriptor, out IMemberDescriptor newDescriptor, out DynValue newValue)
        {
            // Each case either returns true with both outputs set or breaks to the shared tail. A
            // case may already have assigned newDescriptor before breaking, and the tail resets it
            // to null.
            switch (indexName?.ToLowerInvariant() ?? string.Empty)
            {
                case "isvisible":
                    // isvisible is remapped only when the resolved member is UIElement.IsVisible
                    // of type bool, which is read-only in WPF, so the write is redirected to the
                    // Visibility property.
                    if (descriptor is PropertyMemberDescriptor pd
                        && pd.PropertyInfo is PropertyInfo pi
                        && pi.Name == nameof(UIElement.IsVisible)
                        && pi.DeclaringType == typeof(UIElement)
                        && pi.PropertyType == typeof(bool))
                    {
                        newDescriptor = Members.GetOrDefault(nameof(Visibility), StringComparison.Ordinal)
                            ?? throw new ScriptRuntimeException($"Unable to retrieve descriptor for '{nameof(Visibility)}'.");

                        if (value != null && (value.Type == DataType.Boolean))
                        {
                            // true maps to Visible and false to Collapsed, never Hidden;
                            // non-boolean values are not converted.
                            newValue = DynValue.FromObject(script, value.Boolean ? Visibility.Visible : Visibility.Collapsed);

                            return true;
                        }
                    }

                    break;

                case "strokethickness":
                    // Applies only when the member is ObdenixRectangle.StrokeThickness, declared
                    // as a Thickness.
                    if (descriptor is PropertyMemberDescriptor pdsd
                        && pdsd.PropertyInfo is PropertyInfo psdd
                        && psdd.Name == nameof(ObdenixRectangle.StrokeThickness)
                        && psdd.DeclaringType == typeof(ObdenixRectangle)
                        && psdd.PropertyType == typeof(Thickness))
                    {
                        newDescriptor = Members.GetOrDefault(nameof(ObdenixRectangle.StrokeThickness), StringComparison.Ordinal)
                            ?? throw new ScriptRuntimeException($"Unable to retrieve descriptor for '{nameof(ObdenixRectangle.StrokeThickness)}'.");

                        if (value != null && value.Type == DataType.Number)
                        {
                            // A number gives a uniform thickness; for example, 2 becomes
                            // Thickness(2, 2, 2, 2).
                            newValue = DynValue.FromObject(script, new Thickness(value.Number));

                            return true;
                        }
                        else if (value != null && value.Type == DataType.String)
                        {
                            // A string is split on commas. "3" yields a uniform 3, and "1,2,3,4"
                            // yields left 1, top 2, right 3, bottom 4. Any other count falls
                            // through unconverted, and double.Parse throws on a non-numeric part.
                            var values = value.String.Split(',');
                            if (values.Length == 1)
                            {
                                newValue = DynValue.FromObject(script, new Thickness(double.Parse(values[0])));

                                return true;
                            }
                            else if (values.Length == 4)
                            {
                                newValue = DynValue.FromObject(script,
                                    new Thickness(double.Parse(values[0]), double.Parse(values[1]),
                                    double.Parse(values[2]), double.Parse(values[3])));

                                return true;
                            }
                        }
                    }

                    break;

                case "isexecuting":
                    // Redirected to Executing without checking the resolved descriptor, mirroring
                    // the read conversion: true becomes Visible and false becomes Collapsed.
                    newDescriptor = Members.GetOrDefault("Executing", StringComparison.Ordinal)
                        ?? throw new ScriptRuntimeException("Unable to retrieve descriptor for 'Executing'.");

                    if (value != null && (value.Type == DataType.Boolean))
                    {
                        newValue = DynValue.FromObject(script, value.Boolean ? Visibility.Visible : Visibility.Collapsed);

                        return true;
                    }

                    break;
            }

            newDescriptor = null;
            newValue = null;
            return false;
        }
    }
}
