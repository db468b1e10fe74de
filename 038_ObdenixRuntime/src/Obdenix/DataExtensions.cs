/*
 * Looks up the element stored under "Runtime" in a Data object and returns it as a RuntimeElement,
 * or null when the data is null or holds another type.
 */
using Obdenix.Runtime;

namespace Obdenix
{
    internal static class DataExtensions
    {
        #region Methods

        public static RuntimeElement GetRuntimeElement(this Data value)
        {
            RuntimeElement result = null;
            if (value != null)
                result = value["Runtime"] as RuntimeElement;
            return result;
        }

        public static bool TryGetRuntimeElement(this Data value, out RuntimeElement runtimeElement)
        {
            runtimeElement = value.GetRuntimeElement();
            return runtimeElement != null;
        }
        #endregion
    }
}
