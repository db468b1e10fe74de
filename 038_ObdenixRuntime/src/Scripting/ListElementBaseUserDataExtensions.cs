/*
 * Script-visible helper that appends a network info collection's items to list user data.
 */
namespace Obdenix.Runtime.Scripting
{
    internal static class ListElementBaseUserDataExtensions
    {
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)] 
        public static bool Add<T>(this ListElementBaseUserData<T> value, NetworkInfoCollectionElementUserData data)
            where T : ListElement
        {
            // A null target returns false; a null data argument throws only when the target
            // exists.
            if (value != null)
            {
                value.Add(data.GetOrThrowIfNull(nameof(data)).Value.Items);
                return true;
            }

            return false;
        }
    }
}
