/*
 * Runs a caller-supplied delegate for a function-call context and wraps its result as a return
 * context holding typed function values. TryExecute filters by function name and invokes the
 * delegate. If the delegate already built a return context, it is passed through with missing name
 * and tag filled in. Otherwise a new one comes from CreateReturnContext and is filled with one
 * value, or one value per item of an enumerable result. AddValueToReturnContext picks the From
 * overload for each item.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Obdenix.ExtensionKit;

public static class CustomListExecuteParameterContextExtensions
{
    /// <summary>
    /// Passes a null name, which makes the name filter accept any function.
    /// </summary>
    public static bool TryExecute<TResult>(this CustomListExecuteParameterContext context, CustomListData data, Func<CustomListData, CustomListExecuteParameterContext, TResult> func, out CustomListExecuteReturnContext returnContext)
        => TryExecute(context, null, data, func, out returnContext);

    public static bool TryExecute<TResult>(this CustomListExecuteParameterContext context, string functionName, CustomListData data, Func<CustomListData, CustomListExecuteParameterContext, TResult> func, out CustomListExecuteReturnContext returnContext)
    {
        if (context != null)
        {
            // A null functionName matches any context; otherwise case is ignored, so "sum" matches
            // a context named "SUM".
            if (functionName == null || context.FunctionName.Equals(functionName, StringComparison.OrdinalIgnoreCase))
            {
                // A null delegate counts as not handled: false with a null return context.
                if (func != null)
                {
                    var result = func.Invoke(data, context);

                    if (typeof(TResult) == typeof(CustomListExecuteReturnContext))
                    {
                        // If the delegate returned null here, the method still reports true, with
                        // a null return context.
                        returnContext = result as CustomListExecuteReturnContext;

                        if (returnContext != null)
                        {
                            // Name and tag are copied from the incoming context only when the
                            // delegate left them unset; values it set are kept.
                            if (string.IsNullOrEmpty(returnContext.FunctionName))
                            {
                                returnContext.FunctionName = context.FunctionName;
                            }

                            if (returnContext.Tag == null)
                            {
                                returnContext.Tag = context.Tag;
                            }
                        }

                        return true;
                    }
                    else
                    {
                        returnContext = CreateReturnContext(context);
                        // Strings and object elements are IEnumerable too, so a TResult of string,
                        // element or element collection is kept out of this path and added as a
                        // single value.
                        if (typeof(TResult) != typeof(string) && typeof(TResult) != typeof(CustomListObjectElement) && typeof(TResult) != typeof(CustomListObjectElementCollection) && (typeof(TResult).IsArray || typeof(IEnumerable).IsAssignableFrom(typeof(TResult))))
                        {
                            // Each item becomes its own value, e.g. a List<double> holding 1 and 2
                            // yields two Double values.
                            foreach (var value in (IEnumerable)result)
                                AddValueToReturnContext(returnContext, value);
                        }
                        else
                            AddValueToReturnContext(returnContext, result);
                        return true;
                    }
                }
            }
        }

        returnContext = null;
        return false;
    }

    /// <summary>
    /// A null context gives a return context with null name and tag.
    /// </summary>
    public static CustomListExecuteReturnContext CreateReturnContext(this CustomListExecuteParameterContext context) => new()
    {
        FunctionName = context?.FunctionName,
        Tag = context?.Tag
    };

    /// <summary>
    /// Object elements and element collections are kept as they are; other primitives are
    /// converted to double when possible; anything else is stored via ToString.
    /// </summary>
    private static void AddValueToReturnContext(CustomListExecuteReturnContext returnContext, object value)
    {
        // Null goes through the string overload, since value as string is null there.
        if (value == null || value is string)
        {
            returnContext.Values.Add(CustomListExecuteFunctionValue.From(value as string));
        }
        else if (value is double)
        {
            var valueDouble = (double)value;
            returnContext.Values.Add(CustomListExecuteFunctionValue.From(valueDouble));
        }
        else if (value is bool)
        {
            var valueBoolean = (bool)value;
            returnContext.Values.Add(CustomListExecuteFunctionValue.From(valueBoolean));
        }
        else if (value is CustomListObjectElement || value is CustomListObjectElementCollection)
        {
            returnContext.Values.Add(CustomListExecuteFunctionValue.From(value));
        }
        else
        {
            var type = value.GetType();
            // Primitives are converted to double: an int 3 becomes 3.0. A char is primitive too,
            // but Convert.ChangeType to double throws for it, so the empty catch falls through and
            // 'A' is stored as the text "A".
            if (type.IsPrimitive && type.IsArray == false)
            {
                try
                {
                    var valueDouble = (double)Convert.ChangeType(value, typeof(double));
                    returnContext.Values.Add(CustomListExecuteFunctionValue.From(valueDouble));
                    return;
                }
                catch
                {
                }
            }

            // Non-primitive values such as decimal or DateTime are stored as their ToString text.
            returnContext.Values.Add(CustomListExecuteFunctionValue.From(value.ToString()));
        }
    }
}
