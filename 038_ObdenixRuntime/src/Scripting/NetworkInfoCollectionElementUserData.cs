/*
 * Presents a list of network interface entries to MoonSharp scripts. Count is the number of items,
 * or 0 when the list or its items are null. Lan and Wlan each return, as a DynValue, the first
 * item whose IsWlan property holds bool false or true respectively. Items without IsWlan, or with
 * a non-bool value, match neither, and nil is returned when nothing matches.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System.Linq;

namespace Obdenix.Runtime.Scripting
{
    public class NetworkInfoCollectionElementUserData : ComplexElementUserData<Obdenix.Runtime.ListElement>
    {
        //Constructors
        public NetworkInfoCollectionElementUserData(Obdenix.Runtime.ListElement value) : base(value)
        {
            if (!CachedMembersUsed)
                UpdateMemberCache();
        }

        [MoonSharpVisible(true)]
        public int Count => Value?.Items?.Count ?? 0;

        [MoonSharpVisible(true)]

        //Properties
        public DynValue Lan
        {
            get
            {
                if (Value != null && Value.Items.Count > 0)
                {
                    foreach (var eth in Value.Items.Cast<Obdenix.Runtime.ObjectElement>())
                    {
                        var isWlan = eth.Properties?["IsWlan"];
                        if (isWlan != null && isWlan.Value is bool isWlanValue && isWlanValue == false)
                            return eth.ToDynValue();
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
                    foreach (var eth in Value.Items.Cast<Obdenix.Runtime.ObjectElement>())
                    {
                        var isWlan = eth.Properties?["IsWlan"];
                        if (isWlan != null && isWlan.Value is bool isWlanValue && isWlanValue)
                            return eth.ToDynValue();
                    }
                }

                return DynValue.Nil;
            }
        }


        //Methods
        protected override string GetCacheKey()
        {
            // Returns only the type name, so every instance of this class yields the same cache
            // key.
            return (GetType().Name);
        }
    }
}
