/*
 * Holds a current parent name per thread; ThreadStatic gives each thread its own copy, which is
 * null until that thread sets it.
 */
using System;

namespace Obdenix.Designer.Json
{
    internal static class InfoObjectJsonConverterContext
    {
        #region Fields

        [ThreadStatic]
        internal static string CurrentParentName;

        #endregion Fields
    }
}
