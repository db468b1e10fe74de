/*
 * Wraps a value as a read-only collection for scripts. Counting and positional access go through
 * CollectionHelper. Each item read is converted to a script value: strings, booleans and doubles
 * map directly, other numeric types become doubles, and any other non-null item is wrapped as
 * userdata. Failures and null items yield nil.
 */
using System;
using Obdenix.Designer.Helpers;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class ReadOnlyCollectionUserData : ComplexElementUserData<object>
{
    public ReadOnlyCollectionUserData(object value) : base(value)
    {
        // When CollectionHelper reports that it built a replacement collection, the wrapped value
        // is swapped for it, so Count and indexing work on the new collection.
        if (CollectionHelper.CreateCollectionIfNeeded(value, out var newValue))
        {
            SetValue(newValue);
        }
    }

    [MoonSharpVisible(true)]
    public int Count => CollectionHelper.GetCount(Value);

    protected override DynValue TryIndexUnknown(Script script, double index)
    {
        try
        {
            // Any exception thrown while fetching the item is caught by the outer handler, and the
            // read returns nil.
            var item = CollectionHelper.GetItem(Value, index);

            try
            {
                switch (item)
                {
                    case string text:
                        return DynValue.NewString(text);
                    case bool boolValue:
                        return DynValue.NewBoolean(boolValue);
                    case double dblValue:
                        return DynValue.NewNumber(dblValue);
                    default:
                        // Other numeric types are widened to double; for example, an int 3 becomes
                        // the number 3. If the conversion throws, the item falls through and is
                        // wrapped as userdata.
                        if (item.IsNumericType())
                        {
                            try
                            {
                                return DynValue.NewNumber(Convert.ToDouble(item));
                            }
                            catch
                            {
                                // if not convertible to double, just continue with the last option
                            }
                        }

                        break;
                }
            }
            catch
            {
                // last option would break in this case, so just pass through this error
            }

            // A null item, or a switch that threw, reaches this point. Only non-null items are
            // wrapped; everything else returns nil below.
            if (item != null)
            {
                return UserData.Create(item);
            }
        }
        catch
        {
            // nothing to do, item cannot be accessed.
        }

        return DynValue.Nil;
    }
}
