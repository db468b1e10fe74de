/*
 * Lists snippet scopes; Both is 0 and the default, and None is 3.
 */
namespace Obdenix.Designer.Scripting
{
    public enum SnippetScope
    {
        Both = 0,
        Intellisense = 1,
        ScriptBox = 2,
        None = 3
    }
}
