/*
 * Wraps a list of network entries for scripts and exposes the entry count plus the first wired and
 * the first wireless entry. Both lookups scan the items in order and decide by each item's
 * "IsWlan" property, returning nil when nothing fits.
 */
#nullable enable

using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class NetworkInfoCollectionElementUserData : ComplexElementUserData<ListElementInfo>
    {
        [MoonSharpVisible(true)]
        public int Count
        {
            get
            {
                // Null-safe: a missing list or item collection counts as 0.
                return Value?.Items?.Count ?? 0;
            }
        }

        [MoonSharpVisible(true)]
        public DynValue Lan
        {
            get
            {
                if (Value != null && Value.Items.Count > 0)
                {
                    foreach (ObjectElementInfo item in Value.Items)
                    {
                        DataElementInfo? isWlanElement = item.Properties["IsWlan"];
                        // Only a stored bool counts; items without "IsWlan" or with a non-bool
                        // value are skipped, so an item holding the string "false" is never
                        // chosen.
                        if (isWlanElement != null && isWlanElement.Value is bool isWlan && !isWlan)
                        {
                            return item.ToDynValue();
                        }
                    }
                }

                return DynValue.Nil;
            }
        }

        [MoonSharpVisible(true)]
        public DynValue Wlan
        {
            get
            {
                if (Value != null && Value.Items.Count > 0)
                {
                    foreach (ObjectElementInfo item in Value.Items)
                    {
                        DataElementInfo? isWlanElement = item.Properties["IsWlan"];
                        // Mirror of Lan: the first item whose "IsWlan" is true wins, even if later
                        // items also qualify.
                        if (isWlanElement != null && isWlanElement.Value is bool isWlan && isWlan)
                        {
                            return item.ToDynValue();
                        }
                    }
                }

                return DynValue.Nil;
            }
        }

        public NetworkInfoCollectionElementUserData(ListElementInfo value)
            : base(value)
        {

        }
    }
}
