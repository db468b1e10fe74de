/*
 * Returns the enabled screens whose View holds non-whitespace text, or an empty array when the
 * collection is null.
 */
using Obdenix.Runtime.Controls;
using System;
using System.Linq;

namespace Obdenix.Runtime
{
    static class ScreenCollectionExtensions
    {

        public static Screen[] GetActiveScreens(this ScreenCollection value)
        {
            return value?.Where(s => s.IsEnabled && !s.View.IsNullOrWhiteSpace()).ToArray() ?? Array.Empty<Screen>();
        }
    }
}
