using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime
{
    internal static class ScriptingRuntimeExtensions
    {
        /// <summary>The item at the index of a list, array or sequence; null when there is none.</summary>
        public static object GetItem(this object value, int index) => value switch
        {
            IList list => index >= 0 && index < list.Count ? list[index] : null,
            IEnumerable sequence => sequence.Cast<object>().Skip(index).FirstOrDefault(),
            _ => null
        };

        /// <summary>The arguments with every tuple replaced by its values.</summary>
        public static List<DynValue> ToFlatList(this CallbackArguments args)
        {
            var result = new List<DynValue>();
            for (int i = 0; i < args.Count; i++)
            {
                Flatten(args[i], result);
            }
            return result;
        }

        private static void Flatten(DynValue value, List<DynValue> result)
        {
            if (value.Type == DataType.Tuple)
            {
                foreach (var item in value.Tuple)
                {
                    Flatten(item, result);
                }
            }
            else
            {
                result.Add(value);
            }
        }

        public static uint AsUnsignedInteger(this string value, uint defaultValue = 0)
            => uint.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
    }
}
