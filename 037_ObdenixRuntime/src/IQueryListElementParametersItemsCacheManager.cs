/*
 * Reloads cached items for a query list element's parameter values, returning a success flag and a
 * key.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public interface IQueryListElementParametersItemsCacheManager
    {
        (bool Success, string Key) Reload(QueryListElement queryElement, Dictionary<string, object> parameterValues);
    }
}
