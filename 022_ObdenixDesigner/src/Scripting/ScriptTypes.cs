/*
 * Lists script types All, Events and Properties, numbered 0 to 2.
 */
namespace Obdenix.Designer.Scripting
{
    internal enum ScriptTypes
    {
        All,
        Events,
        Properties
    }
}
