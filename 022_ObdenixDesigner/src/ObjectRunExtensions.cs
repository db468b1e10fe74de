using System;

namespace Obdenix.Designer
{
    /// <summary>
    /// Runs code on a value found at run time, e.g. the tree or list item under the mouse.
    /// </summary>
    internal static class ObjectRunExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> with <paramref name="value"/>; a null value does nothing.
        /// </summary>
        public static void Run<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }
    }
}
