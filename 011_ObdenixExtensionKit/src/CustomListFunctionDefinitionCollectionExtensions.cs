/*
 * Combines two function definition collections by name, comparing with the invariant culture and
 * ignoring case. Merge appends only definitions whose name is not yet present. Refresh first
 * removes every non-static definition and then merges the same way, so static definitions stay and
 * win over incoming ones with the same name.
 */
using System.Linq;

namespace Obdenix.ExtensionKit;

public static class CustomListFunctionDefinitionCollectionExtensions
{
    public static void Merge(this CustomListFunctionDefinitionCollection functions,
                             CustomListFunctionDefinitionCollection functionsToMerge)
    {
        if (functions == null || functionsToMerge == null || functionsToMerge.Count == 0) return;

        foreach (var functionToMerge in functionsToMerge)
        {
            // An existing definition with a null name never counts as a match, and an incoming
            // null name is compared as an empty string. Added items join the search, so a later
            // incoming item with the same name is skipped.
            if (!functions.Any(f
                => (f.Name?.Equals(functionToMerge.Name ?? string.Empty, System.StringComparison.InvariantCultureIgnoreCase)) ?? false))
            {
                functions.Add(functionToMerge);
            }
        }
    }

    public static void Refresh(this CustomListFunctionDefinitionCollection functions,
                               CustomListFunctionDefinitionCollection functionsToMerge)
    {
        // With an empty incoming collection this returns early, so non-static definitions are not
        // removed.
        if (functions == null || functionsToMerge == null || functionsToMerge.Count == 0) return;

        // ToArray copies the matches first so the collection is not changed while being
        // enumerated.
        foreach (var function in functions.Where(f => f.IsStatic == false).ToArray())
        {
            functions.Remove(function);
        }

        foreach (var functionToMerge in functionsToMerge)
        {
            if (!functions.Any(f
                => (f.Name?.Equals(functionToMerge.Name ?? string.Empty, System.StringComparison.InvariantCultureIgnoreCase)) ?? false))
            {
                functions.Add(functionToMerge);
            }
        }
    }
}
