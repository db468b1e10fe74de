using MoonSharp.Interpreter;
using System.Diagnostics.CodeAnalysis;
namespace Obdenix.Designer.Scripting;

[SuppressMessage(
    "Wortschatz",
    "PB0422:This identifier is unknown to spell-checking.",
    Justification = "Disabled wordlist."
)]
internal static class ScriptExtensions
{
    /// <summary>
    /// Adds the <paramref name="data"/> to the globals of the specified <paramref name="script"/>.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="name">The name of the object.</param>
    /// <param name="data">The data that needs to be added.</param>
    public static void AddToGlobals(this Script script, string name, object data)
    {
        // A null script or empty name makes this a no-op rather than an error.
        if (script == null || name.IsNullOrEmpty())
        {
            return;
        }

        // Registers the name as given, with a lower first letter and all lower case, skipping
        // duplicates. For example "MyObj" also gives "myObj" and "myobj", but "data" is registered
        // once.
        var names = new List<string> { name };
        foreach (var standardAlias in new[]
                 {
                     name.LowerFirstLetter(),
                     name.ToLowerInvariant()
                 })
        {
            if (!names.Contains(standardAlias))
            {
                names.Add(standardAlias);
            }
        }

        foreach (var objectName in names)
        {
            script.Globals[objectName] = data;
        }
    }
}
